/*
 * Declares the exported functions of the native CM100U_PM.dll library for .NET through platform
 * invoke, along with the reading identifiers and status numbers used with them. Nearly every
 * import takes a board number, and the per-meter imports also take a power-meter ID. Each import
 * returns a uint. Further values come back through ref parameters or through arrays the caller
 * supplies for the native code to fill. The managed side keeps no state, so every call goes
 * straight to the library.
 */
namespace CM100PM_DotNET
{
    /// <summary>
    /// Every member here is static or a nested type, so nothing is gained by creating an instance.
    /// </summary>
    public class CM100PM
    {

        /// <summary>
        /// Numbers 36 readings as four blocks of nine, one block per suffix a to d. Each block
        /// keeps the order V, I, kW, kvar, kVA, PF, kWh, kvarh, kVAh, so value = block × 9 +
        /// position; for example DataName_kW_c is 2 × 9 + 2 = 20, which is 0x14. The ushort base
        /// type sets the size of the argument passed to CM100PM_ReadData.
        /// </summary>
        public enum PM_DataName : ushort
        {
            DataName_V_a = 0x0000,
            DataName_I_a = 0x0001,
            DataName_kW_a = 0x0002,
            DataName_kvar_a = 0x0003,
            DataName_kVA_a = 0x0004,
            Dataname_PF_a = 0x0005,
            DataName_kWh_a = 0x0006,
            DataName_kvarh_a = 0x0007,
            DataName_kVAh_a = 0x0008,
            /// <summary>
            /// The second block starts at 9 (0x09), one past kVAh_a at 8.
            /// </summary>
            DataName_V_b = 0x0009,
            DataName_I_b = 0x000A,
            DataName_kW_b = 0x000B,
            DataName_kvar_b = 0x000C,
            DataName_kVA_b = 0x000D,
            Dataname_PF_b = 0x000E,
            DataName_kWh_b = 0x000F,
            DataName_kvarh_b = 0x0010,
            DataName_kVAh_b = 0x0011,
            DataName_V_c = 0x0012,
            DataName_I_c = 0x0013,
            DataName_kW_c = 0x0014,
            DataName_kvar_c = 0x0015,
            DataName_kVA_c = 0x0016,
            Dataname_PF_c = 0x0017,
            DataName_kWh_c = 0x0018,
            DataName_kvarh_c = 0x0019,
            DataName_kVAh_c = 0x001A,
            /// <summary>
            /// The last block starts at 27 (0x1B), and kVAh_d at 35 (0x23) is the highest value.
            /// </summary>
            DataName_V_d = 0x001B,
            DataName_I_d = 0x001C,
            DataName_kW_d = 0x001D,
            DataName_kvar_d = 0x001E,
            DataName_kVA_d = 0x001F,
            Dataname_PF_d = 0x0020,
            DataName_kWh_d = 0x0021,
            DataName_kvarh_d = 0x0022,
            DataName_kVAh_d = 0x0023
        }

        /// <summary>
        /// These status values share the uint type returned by every import below. Zero means no
        /// error, the 100xx group covers driver and board conditions, and the 10xx group covers
        /// meter, ratio and firmware conditions. They are static fields rather than constants, so
        /// they cannot be used as case labels in a switch.
        /// </summary>
        public static uint RetCode_NoError = 0;
        public static uint RetCode_DriverError = 10001;
        public static uint RetCode_ActiveBoardError = 10002;
        public static uint RetCode_BoardNumberError = 10003;
        public static uint RetCode_PortNumberError = 10004;
        public static uint RetCode_InitError = 10007;
        public static uint RetCode_SoftBufferIsEmpty = 10021;
        public static uint RetCode_SoftBufferIsFull = 10022;
        public static uint RetCode_TimeOut = 10023;
        public static uint RetCode_SetCyclicMsgFailure = 10024;
        public static uint RetCode_DpramOverRange = 10025;
        public static uint RetCode_NoDpramCmd = 10026;
        public static uint RetCode_ModeError = 10027;
        public static uint RetCode_NoFileInside = 10030;
        public static uint RetCode_DownloadFailure = 10031;
        public static uint RetCode_EEPROMDamage = 10032;
        public static uint RetCode_NotEnoughSpace = 10033;
        public static uint RetCode_StillDownloading = 10034;
        public static uint RetCode_BoardModeError = 10035;
        public static uint RetCode_SetDateTimeFailure = 10036;
        /// <summary>
        /// Though listed among the board codes, this value is 1051, outside the 100xx range.
        /// </summary>
        public static uint RetCode_BaudRateError = 1051;
        public static uint RetCode_PMIDNotExist = 1000;
        public static uint RetCode_DataNameError = 1001;
        /// <summary>
        /// These codes run in tens: the 1010s carry the Ratio prefix and the 1020s the Firm prefix,
        /// matching the names of the ratio and firmware-version imports below.
        /// </summary>
        public static uint RatioError_NoGetCMD = 1010;
        public static uint RatioError_NoSetCMD = 1011;
        public static uint RatioError_NoResp = 1012;
        public static uint FirmError_NoGetCMD = 1020;
        public static uint FirmError_NoResp = 1021;
        public static uint PMError_NoSetCMD = 1030;
        public static uint PMError_NoResp = 1031;


        /*********************************
         * CM100U_PM.dll functions
        **********************************/


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_TotalModule(ref byte TotalBoards, [System.Runtime.InteropServices.In()][System.Runtime.InteropServices.Out()] byte[] BoardIDList);


        /// <summary>
        /// CM100PM_TotalModule above passes BoardIDList as a pointer with no length, so the caller
        /// must size that array before the call. TotalBoards is passed by reference so the native
        /// side has somewhere to write a count.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_ActiveBoard(byte BoardNo);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_CloseBoard(byte BoardNo);


        /// <summary>
        /// Takes no arguments, so the returned uint is its only result; unlike most imports here,
        /// no ref parameter carries a value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_GetDLLVersion();


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_GetFirmwareVersion(byte BoardNo);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_ResetFirmware(byte BoardNo);


        /// <summary>
        /// PMIDCount is passed by reference and PMIDArray as a pointer without its length, so the
        /// caller sizes the array. The Set variant below passes the count by value instead.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_GetPMIDs(byte BoardNo, ref byte PMIDCount, [System.Runtime.InteropServices.In()][System.Runtime.InteropServices.Out()] byte[] PMIDArray);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_SetPMIDs(byte BoardNo, byte PMIDCount, [System.Runtime.InteropServices.In()][System.Runtime.InteropServices.Out()] byte[] PMIDArray);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_GetBaudRate(byte BoardNo, ref byte BaudRate);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_SetBaudRate(byte BoardNo, byte BaudRate);


        /// <summary>
        /// AutoRespTime is a 32-bit uint here, while settings such as baud rate are single bytes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_SetAutoRespTime(byte BoardNo, uint AutoRespTime);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_GetAutoRespTime(byte BoardNo, ref uint AutoRespTime);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_StartAutoResp(byte BoardNo);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_StopAutoResp(byte BoardNo);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_GetCANStatus(byte BoardNo, ref byte CANStatus);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_GetPowerMeterStatus(byte BoardNo, byte PMID, ref byte Status);


        /// <summary>
        /// This import names its first parameter cSlot where the others use BoardNo, and the
        /// PM_DataName value travels as a 16-bit number.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_ReadData(byte cSlot, byte PMID, PM_DataName DataName, ref float fData);


        /// <summary>
        /// This and the next import are two forms of one read: one fills a byte array and the other
        /// a float array. In both, DataLen is passed by reference so the native side can read and
        /// change it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_ReadAllData_BYTE(byte BoardNo, byte PMID, ref ushort DataLen, [System.Runtime.InteropServices.In()][System.Runtime.InteropServices.Out()] byte[] DataArray);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_ReadAllData_FLOAT(byte BoardNo, byte PMID, ref ushort DataLen, [System.Runtime.InteropServices.In()][System.Runtime.InteropServices.Out()] float[] DataArray);


        /// <summary>
        /// Ratio, meter firmware version and new-ID access each use a call ending in CMD plus a
        /// separately declared Value or Resp call for the same board and meter. The managed side
        /// keeps nothing between the two calls.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_GetRatioCMD(byte BoardNo, byte PMID);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_GetRatioValue(byte BoardNo, byte PMID, ref ushort MeterRatio, ref ushort PTRatio, ref ushort CTRatio);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_SetRatioCMD(byte BoardNo, byte PMID, ushort MeterRatio, ushort PTRatio, ushort CTRatio);


        /// <summary>
        /// RespValue is a C# ulong, 64 bits wide, passed by reference.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_SetRatioResp(byte BoardNo, byte PMID, ref ulong RespValue);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_GetPMFirmVerCMD(byte BoardNo, byte PMID);


        /// <summary>
        /// PMFirmVer comes back through a ref ushort, apart from the uint return.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_GetPMFirmVerValue(byte BoardNo, byte PMID, ref ushort PMFirmVer);


        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_SetNewPMIDCMD(byte BoardNo, byte OldPMID, byte NewPMID);


        /// <summary>
        /// Takes NewPMID rather than the old ID that was given to SetNewPMIDCMD.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CM100U_PM.dll")]
        public static extern uint CM100PM_SetNewPMIDResp(byte BoardNo, byte NewPMID, ref ulong RespValue);



    }
}
