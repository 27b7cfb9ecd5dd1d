/*
 * xUnit tests for the CM100PM API on boards 1 and 2, asserting return codes and values for board
 * setup, meter lists, baud rate, auto-response, status, readings and the paired command/result
 * calls. State set by one test is seen by the next, so tests restore the meter lists they change.
 * Each paired call works the same way: a *CMD or Set call queues a request, the first matching
 * value or Resp call returns its result, and a second one reports a No*CMD error.
 */
using Xunit;
using static CM100PM_DotNET.CM100PM;

namespace CM100PM_DotNET.Tests
{
    // The stand-in's state lasts for the process: each test opens its boards and puts back the meter lists it changes.
    public class CM100PMTests
    {
        /// <summary>
        /// xUnit builds a fresh instance per test, so both boards are activated before every test,
        /// including after ActiveBoardAndCloseBoard closes board 2.
        /// </summary>
        public CM100PMTests()
        {
            CM100PM_ActiveBoard(1);
            CM100PM_ActiveBoard(2);
        }

        [Fact]
        public void TotalModuleListsTheBoards()
        {
            byte total = 0;
            var ids = new byte[16];
            Assert.Equal(RetCode_NoError, CM100PM_TotalModule(ref total, ids));
            // Only the first total entries are compared; the rest of the buffer is ignored.
            Assert.Equal(new byte[] { 1, 2 }, ids[..total]);
        }

        [Fact]
        public void ActiveBoardAndCloseBoard()
        {
            byte status = 0;
            // Board 9 is not a known board, so it is rejected rather than activated.
            Assert.Equal(RetCode_BoardNumberError, CM100PM_ActiveBoard(9));
            Assert.Equal(RetCode_NoError, CM100PM_CloseBoard(2));
            // A closed board refuses other calls with ActiveBoardError until it is activated
            // again.
            Assert.Equal(RetCode_ActiveBoardError, CM100PM_GetCANStatus(2, ref status));
            Assert.Equal(RetCode_NoError, CM100PM_ActiveBoard(2));
            Assert.Equal(RetCode_NoError, CM100PM_GetCANStatus(2, ref status));
        }

        [Fact]
        public void Versions()
        {
            Assert.Equal(0x0100u, CM100PM_GetDLLVersion());
            Assert.Equal(0x0103u, CM100PM_GetFirmwareVersion(2));
        }

        [Fact]
        public void SetPMIDsReplacesTheMeterList()
        {
            byte count = 0;
            var ids = new byte[255];
            Assert.Equal(RetCode_NoError, CM100PM_GetPMIDs(1, ref count, ids));
            Assert.Equal(new byte[] { 1, 2 }, ids[..count]);
            // The list is replaced in the given order, 2, 1, 7, not sorted.
            Assert.Equal(RetCode_NoError, CM100PM_SetPMIDs(1, 3, new byte[] { 2, 1, 7 }));
            Assert.Equal(RetCode_NoError, CM100PM_GetPMIDs(1, ref count, ids));
            Assert.Equal(new byte[] { 2, 1, 7 }, ids[..count]);
            // Restores the list {1, 2} that ReadDataGivesTheMeterReadings and NewPMIDPair rely on.
            CM100PM_SetPMIDs(1, 2, new byte[] { 1, 2 });
        }

        [Fact]
        public void BaudRateTakesCodesZeroToSeven()
        {
            byte baud = 0;
            Assert.Equal(RetCode_NoError, CM100PM_SetBaudRate(1, 7));
            // 8 is the first rejected code, and the rejected call leaves the earlier 7 in place,
            // as the read-back shows.
            Assert.Equal(RetCode_BaudRateError, CM100PM_SetBaudRate(1, 8));
            Assert.Equal(RetCode_NoError, CM100PM_GetBaudRate(1, ref baud));
            Assert.Equal(7, baud);
        }

        [Fact]
        public void AutoResponseLocksTheSettings()
        {
            uint time = 0;
            Assert.Equal(RetCode_NoError, CM100PM_SetAutoRespTime(2, 500));
            Assert.Equal(RetCode_NoError, CM100PM_StartAutoResp(2));
            // While auto-response runs, every setting change returns ModeError.
            Assert.Equal(RetCode_ModeError, CM100PM_SetAutoRespTime(2, 100));
            Assert.Equal(RetCode_ModeError, CM100PM_SetPMIDs(2, 0, new byte[0]));
            Assert.Equal(RetCode_ModeError, CM100PM_SetBaudRate(2, 1));
            Assert.Equal(RetCode_NoError, CM100PM_StopAutoResp(2));
            Assert.Equal(RetCode_NoError, CM100PM_GetAutoRespTime(2, ref time));
            // The rejected change to 100 did not overwrite the stored 500.
            Assert.Equal(500u, time);
        }

        [Fact]
        public void ResetFirmwareStopsAutoResponse()
        {
            CM100PM_StartAutoResp(1);
            Assert.Equal(RetCode_NoError, CM100PM_ResetFirmware(1));
            // Under auto-response this would give ModeError, so success shows the reset stopped
            // it.
            Assert.Equal(RetCode_NoError, CM100PM_SetAutoRespTime(1, 0));
        }

        [Fact]
        public void StatusOfTheBoardAndItsMeters()
        {
            byte status = 0;
            Assert.Equal(RetCode_NoError, CM100PM_GetCANStatus(2, ref status));
            Assert.Equal(1, status);
            Assert.Equal(RetCode_NoError, CM100PM_GetPowerMeterStatus(2, 5, ref status));
            Assert.Equal(1, status);
            // Meter 9 is not in board 2's list here, so it is unknown rather than merely offline.
            Assert.Equal(RetCode_PMIDNotExist, CM100PM_GetPowerMeterStatus(2, 9, ref status));
        }

        [Fact]
        public void ListedMeterOffTheBus()
        {
            byte status = 1;
            float value = 0;
            ushort meter = 0, pt = 0, ct = 0;
            // Meter 9 is now listed but does not answer: status is 0, reads time out, and a ratio
            // request is accepted yet its value reports no response.
            CM100PM_SetPMIDs(2, 2, new byte[] { 5, 9 });
            Assert.Equal(RetCode_NoError, CM100PM_GetPowerMeterStatus(2, 9, ref status));
            Assert.Equal(0, status);
            Assert.Equal(RetCode_TimeOut, CM100PM_ReadData(2, 9, PM_DataName.DataName_V_a, ref value));
            Assert.Equal(RetCode_NoError, CM100PM_GetRatioCMD(2, 9));
            Assert.Equal(RatioError_NoResp, CM100PM_GetRatioValue(2, 9, ref meter, ref pt, ref ct));
            // Restores board 2's list to {5}, which the status test's PMIDNotExist check depends
            // on.
            CM100PM_SetPMIDs(2, 1, new byte[] { 5 });
        }

        [Fact]
        public void ReadDataGivesTheMeterReadings()
        {
            float value = 0;
            Assert.Equal(RetCode_NoError, CM100PM_ReadData(1, 1, PM_DataName.DataName_kWh_c, ref value));
            Assert.Equal(1550.7f, value);
            Assert.Equal(RetCode_NoError, CM100PM_ReadData(2, 5, PM_DataName.DataName_I_a, ref value));
            Assert.Equal(10.5f, value);
            // 0x24 is 36, one past the names 0 to 35 that ReadAllData returns.
            Assert.Equal(RetCode_DataNameError, CM100PM_ReadData(1, 1, (PM_DataName)0x24, ref value));
        }

        [Fact]
        public void ReadAllDataAgreesWithReadData()
        {
            ushort length = 0;
            var floats = new float[36];
            var bytes = new byte[144];
            float value = 0;
            Assert.Equal(RetCode_NoError, CM100PM_ReadAllData_FLOAT(1, 1, ref length, floats));
            Assert.Equal(36, length);
            Assert.Equal(RetCode_NoError, CM100PM_ReadAllData_BYTE(1, 1, ref length, bytes));
            // 144 bytes is 36 floats × 4, so reading i sits at byte offset 4 * i, decoded in
            // machine byte order.
            Assert.Equal(144, length);
            for (int i = 0; i < 36; i++)
            {
                CM100PM_ReadData(1, 1, (PM_DataName)i, ref value);
                Assert.Equal(value, floats[i]);
                Assert.Equal(value, System.BitConverter.ToSingle(bytes, 4 * i));
            }
        }

        [Fact]
        public void GetRatioPair()
        {
            ushort meter = 0, pt = 0, ct = 0;
            Assert.Equal(RetCode_NoError, CM100PM_GetRatioCMD(2, 5));
            Assert.Equal(RetCode_NoError, CM100PM_GetRatioValue(2, 5, ref meter, ref pt, ref ct));
            // An unchanged meter reports 1 for all three values.
            Assert.Equal(new ushort[] { 1, 1, 1 }, new[] { meter, pt, ct });
            // The first value call consumed the request, so a second without a new command fails.
            Assert.Equal(RatioError_NoGetCMD, CM100PM_GetRatioValue(2, 5, ref meter, ref pt, ref ct));
        }

        [Fact]
        public void SetRatioPair()
        {
            ulong resp = 0;
            ushort meter = 0, pt = 0, ct = 0;
            Assert.Equal(RetCode_NoError, CM100PM_SetRatioCMD(1, 1, 2, 100, 50));
            Assert.Equal(RetCode_NoError, CM100PM_SetRatioResp(1, 1, ref resp));
            Assert.Equal(1ul, resp);
            Assert.Equal(RatioError_NoSetCMD, CM100PM_SetRatioResp(1, 1, ref resp));
            CM100PM_GetRatioCMD(1, 1);
            CM100PM_GetRatioValue(1, 1, ref meter, ref pt, ref ct);
            // The values passed to SetRatioCMD come back through GetRatioValue in the same order.
            Assert.Equal(new ushort[] { 2, 100, 50 }, new[] { meter, pt, ct });
        }

        [Fact]
        public void MeterFirmwarePair()
        {
            ushort version = 0;
            Assert.Equal(RetCode_NoError, CM100PM_GetPMFirmVerCMD(1, 2));
            Assert.Equal(RetCode_NoError, CM100PM_GetPMFirmVerValue(1, 2, ref version));
            Assert.Equal(0x0111, version);
            Assert.Equal(FirmError_NoGetCMD, CM100PM_GetPMFirmVerValue(1, 2, ref version));
        }

        [Fact]
        public void NewPMIDPair()
        {
            ulong resp = 0;
            byte count = 0;
            var ids = new byte[255];
            float value = 0;
            Assert.Equal(RetCode_NoError, CM100PM_SetNewPMIDCMD(1, 1, 12));
            Assert.Equal(RetCode_NoError, CM100PM_SetNewPMIDResp(1, 12, ref resp));
            Assert.Equal(1ul, resp);
            // The new ID 12 is used for the response, and the response is consumed by the first
            // call.
            Assert.Equal(PMError_NoSetCMD, CM100PM_SetNewPMIDResp(1, 12, ref resp));
            CM100PM_GetPMIDs(1, ref count, ids);
            // The renamed meter keeps its place in the list, so 12 replaces 1 at the front.
            Assert.Equal(new byte[] { 12, 2 }, ids[..count]);
            Assert.Equal(RetCode_PMIDNotExist, CM100PM_ReadData(1, 1, PM_DataName.DataName_V_a, ref value));
            Assert.Equal(RetCode_NoError, CM100PM_ReadData(1, 12, PM_DataName.DataName_V_a, ref value));
            Assert.Equal(230.1f, value);
            // Renames meter 12 back to 1 so other tests find meter 1 and its readings.
            CM100PM_SetNewPMIDCMD(1, 12, 1);
            CM100PM_SetNewPMIDResp(1, 1, ref resp);
        }
    }
}
