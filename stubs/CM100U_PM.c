/* Stand-in for CM100U_PM.dll, the native driver of the CAN board, for the board itself and for
   the power meters on its bus: none of them is here. On its first call it reads the boards and
   meters from CM100U_PM.txt in the working directory (format in README.md). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { GETRATIO = 1, SETRATIO = 2, GETFIRM = 4, SETID = 8 };

typedef struct
{
    uint8_t id;
    uint16_t firm, ratio[3];
    float data[36];
} Meter;

typedef struct
{
    uint8_t no, open, can, baud, autoresp, count, list[255], pending[255];
    uint32_t firm, resptime;
    int meters;
    Meter m[255];
} Board;

static Board boards[16];
static int total;

static void load(void)
{
    static int done;
    char line[1024], *p, *e;
    FILE *f;
    if (done++ || !(f = fopen("CM100U_PM.txt", "r")))
        return;
    while (fgets(line, sizeof line, f))
    {
        double v[38] = {0};
        int n = 0;
        p = line + strspn(line, " \t");
        int board = !strncmp(p, "board", 5), meter = !strncmp(p, "meter", 5);
        if (!board && !meter)
            continue;
        for (p += 5; n < 38; p = e, n++)
        {
            v[n] = strtod(p, &e);
            if (e == p)
                break;
        }
        Board *b = &boards[total ? total - 1 : 0];
        if (board && total < 16)
        {
            b = &boards[total++];
            b->no = v[0];
            b->firm = v[1];
            b->can = v[2];
        }
        else if (meter && total && b->meters < 255)
        {
            Meter *m = &b->m[b->meters++];
            m->id = b->list[b->count++] = v[0];
            m->firm = v[1];
            m->ratio[0] = m->ratio[1] = m->ratio[2] = 1;
            for (int i = 0; i < 36; i++)
                m->data[i] = v[i + 2];
        }
    }
    fclose(f);
}

/* Finds an open board; 10003 when the number is unknown, 10002 when it is not open. */
static uint32_t find(uint8_t no, Board **b)
{
    load();
    for (int i = 0; i < total; i++)
        if (boards[i].no == no)
        {
            *b = &boards[i];
            return boards[i].open ? 0 : 10002;
        }
    return 10003;
}

static int slot(Board *b, uint8_t id)
{
    for (int i = 0; i < b->count; i++)
        if (b->list[i] == id)
            return i;
    return -1;
}

static Meter *on_bus(Board *b, uint8_t id)
{
    for (int i = 0; i < b->meters; i++)
        if (b->m[i].id == id)
            return &b->m[i];
    return NULL;
}

#define BOARD \
    Board *b; \
    uint32_t rc = find(BoardNo, &b); \
    if (rc) \
        return rc;
#define METER \
    BOARD \
    int s = slot(b, PMID); \
    if (s < 0) \
        return 1000; \
    Meter *m = on_bus(b, PMID);
/* A response takes its command once; 'none' without the command, 'noresp' when the meter is off the bus. */
#define RESPONSE(flag, none, noresp) \
    METER \
    if (!(b->pending[s] & flag)) \
        return none; \
    b->pending[s] &= ~flag; \
    if (!m) \
        return noresp;

uint32_t CM100PM_TotalModule(uint8_t *TotalBoards, uint8_t *BoardIDList)
{
    load();
    *TotalBoards = total;
    for (int i = 0; i < total; i++)
        BoardIDList[i] = boards[i].no;
    return 0;
}

uint32_t CM100PM_ActiveBoard(uint8_t BoardNo)
{
    Board *b;
    if (find(BoardNo, &b) == 10003)
        return 10003;
    b->open = 1;
    return 0;
}

uint32_t CM100PM_CloseBoard(uint8_t BoardNo)
{
    BOARD
    b->open = 0;
    return 0;
}

uint32_t CM100PM_GetDLLVersion(void)
{
    return 0x0100;
}

uint32_t CM100PM_GetFirmwareVersion(uint8_t BoardNo)
{
    BOARD
    return b->firm;
}

uint32_t CM100PM_ResetFirmware(uint8_t BoardNo)
{
    BOARD
    b->autoresp = 0;
    return 0;
}

uint32_t CM100PM_GetPMIDs(uint8_t BoardNo, uint8_t *PMIDCount, uint8_t *PMIDArray)
{
    BOARD
    *PMIDCount = b->count;
    memcpy(PMIDArray, b->list, b->count);
    return 0;
}

uint32_t CM100PM_SetPMIDs(uint8_t BoardNo, uint8_t PMIDCount, uint8_t *PMIDArray)
{
    BOARD
    if (b->autoresp)
        return 10027;
    b->count = PMIDCount;
    memcpy(b->list, PMIDArray, PMIDCount);
    memset(b->pending, 0, sizeof b->pending);
    return 0;
}

uint32_t CM100PM_GetBaudRate(uint8_t BoardNo, uint8_t *BaudRate)
{
    BOARD
    *BaudRate = b->baud;
    return 0;
}

uint32_t CM100PM_SetBaudRate(uint8_t BoardNo, uint8_t BaudRate)
{
    BOARD
    if (b->autoresp)
        return 10027;
    if (BaudRate > 7)
        return 1051;
    b->baud = BaudRate;
    return 0;
}

uint32_t CM100PM_SetAutoRespTime(uint8_t BoardNo, uint32_t AutoRespTime)
{
    BOARD
    if (b->autoresp)
        return 10027;
    b->resptime = AutoRespTime;
    return 0;
}

uint32_t CM100PM_GetAutoRespTime(uint8_t BoardNo, uint32_t *AutoRespTime)
{
    BOARD
    *AutoRespTime = b->resptime;
    return 0;
}

uint32_t CM100PM_StartAutoResp(uint8_t BoardNo)
{
    BOARD
    b->autoresp = 1;
    return 0;
}

uint32_t CM100PM_StopAutoResp(uint8_t BoardNo)
{
    BOARD
    b->autoresp = 0;
    return 0;
}

uint32_t CM100PM_GetCANStatus(uint8_t BoardNo, uint8_t *CANStatus)
{
    BOARD
    *CANStatus = b->can;
    return 0;
}

uint32_t CM100PM_GetPowerMeterStatus(uint8_t BoardNo, uint8_t PMID, uint8_t *Status)
{
    METER
    *Status = m != NULL;
    return 0;
}

uint32_t CM100PM_ReadData(uint8_t BoardNo, uint8_t PMID, uint16_t DataName, float *fData)
{
    METER
    if (DataName > 0x23)
        return 1001;
    if (!m)
        return 10023;
    *fData = m->data[DataName];
    return 0;
}

static uint32_t read_all(uint8_t BoardNo, uint8_t PMID, void *DataArray)
{
    METER
    if (!m)
        return 10023;
    memcpy(DataArray, m->data, sizeof m->data);
    return 0;
}

uint32_t CM100PM_ReadAllData_BYTE(uint8_t BoardNo, uint8_t PMID, uint16_t *DataLen, uint8_t *DataArray)
{
    uint32_t rc = read_all(BoardNo, PMID, DataArray);
    if (!rc)
        *DataLen = 144;
    return rc;
}

uint32_t CM100PM_ReadAllData_FLOAT(uint8_t BoardNo, uint8_t PMID, uint16_t *DataLen, float *DataArray)
{
    uint32_t rc = read_all(BoardNo, PMID, DataArray);
    if (!rc)
        *DataLen = 36;
    return rc;
}

uint32_t CM100PM_GetRatioCMD(uint8_t BoardNo, uint8_t PMID)
{
    METER
    b->pending[s] |= GETRATIO;
    return 0;
}

uint32_t CM100PM_GetRatioValue(uint8_t BoardNo, uint8_t PMID, uint16_t *MeterRatio, uint16_t *PTRatio, uint16_t *CTRatio)
{
    RESPONSE(GETRATIO, 1010, 1012)
    *MeterRatio = m->ratio[0];
    *PTRatio = m->ratio[1];
    *CTRatio = m->ratio[2];
    return 0;
}

uint32_t CM100PM_SetRatioCMD(uint8_t BoardNo, uint8_t PMID, uint16_t MeterRatio, uint16_t PTRatio, uint16_t CTRatio)
{
    METER
    b->pending[s] |= SETRATIO;
    if (m)
    {
        m->ratio[0] = MeterRatio;
        m->ratio[1] = PTRatio;
        m->ratio[2] = CTRatio;
    }
    return 0;
}

uint32_t CM100PM_SetRatioResp(uint8_t BoardNo, uint8_t PMID, uint64_t *RespValue)
{
    RESPONSE(SETRATIO, 1011, 1012)
    *RespValue = 1;
    return 0;
}

uint32_t CM100PM_GetPMFirmVerCMD(uint8_t BoardNo, uint8_t PMID)
{
    METER
    b->pending[s] |= GETFIRM;
    return 0;
}

uint32_t CM100PM_GetPMFirmVerValue(uint8_t BoardNo, uint8_t PMID, uint16_t *PMFirmVer)
{
    RESPONSE(GETFIRM, 1020, 1021)
    *PMFirmVer = m->firm;
    return 0;
}

uint32_t CM100PM_SetNewPMIDCMD(uint8_t BoardNo, uint8_t OldPMID, uint8_t NewPMID)
{
    uint8_t PMID = OldPMID;
    METER
    if (m)
        m->id = NewPMID;
    b->list[s] = NewPMID;
    b->pending[s] |= SETID;
    return 0;
}

uint32_t CM100PM_SetNewPMIDResp(uint8_t BoardNo, uint8_t NewPMID, uint64_t *RespValue)
{
    uint8_t PMID = NewPMID;
    RESPONSE(SETID, 1030, 1031)
    *RespValue = 1;
    return 0;
}
