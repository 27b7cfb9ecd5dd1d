/*
 * Lists the boards found, opens each one, prints its firmware version and meter IDs, then reads
 * phase-a voltage, current and kW for each meter before closing the board. Each call goes through
 * Check, which prints a failing status and returns success as a bool. This lets the caller skip a
 * board, skip a meter, or stop chaining reads after the first failure.
 */
using System;
using static CM100PM_DotNET.CM100PM;

class Program
{
    /// <summary>
    /// Prints only when the status differs from RetCode_NoError, so successful calls stay silent;
    /// the bool result lets callers branch or chain with &amp;&amp;.
    /// </summary>
    static bool Check(string call, uint status)
    {
        if (status != RetCode_NoError)
        {
            Console.WriteLine($"{call}: status {status}");
        }
        return status == RetCode_NoError;
    }

    static void Main()
    {
        byte total = 0, count = 0;
        // The call fills only the first total entries; the meters buffer holds 255 because its
        // count comes back as a byte.
        var boards = new byte[16];
        var meters = new byte[255];
        if (!Check("CM100PM_TotalModule", CM100PM_TotalModule(ref total, boards)))
        {
            return;
        }
        // Slicing to total skips unfilled zero entries, which would otherwise be treated as board
        // 0.
        foreach (byte board in boards[..total])
        {
            if (!Check("CM100PM_ActiveBoard", CM100PM_ActiveBoard(board)))
            {
                // A board that failed to activate is not closed.
                continue;
            }
            // X4 prints the version as four hex digits, e.g. 0x0103 as "0103".
            Console.WriteLine($"board {board}: firmware 0x{CM100PM_GetFirmwareVersion(board):X4}");
            if (Check("CM100PM_GetPMIDs", CM100PM_GetPMIDs(board, ref count, meters)))
            {
                Console.WriteLine($"  meters: {string.Join(", ", meters[..count])}");
                foreach (byte meter in meters[..count])
                {
                    float v = 0, i = 0, kW = 0;
                    // && stops at the first failed read, so later reads are not attempted and the
                    // line is not printed; Check has already reported the failure.
                    if (Check("CM100PM_ReadData", CM100PM_ReadData(board, meter, PM_DataName.DataName_V_a, ref v))
                        && Check("CM100PM_ReadData", CM100PM_ReadData(board, meter, PM_DataName.DataName_I_a, ref i))
                        && Check("CM100PM_ReadData", CM100PM_ReadData(board, meter, PM_DataName.DataName_kW_a, ref kW)))
                    {
                        Console.WriteLine($"  meter {meter}: {v} V, {i} A, {kW} kW on phase a");
                    }
                }
            }
            // Closing runs whether or not the meter list was read, with its result only reported.
            Check("CM100PM_CloseBoard", CM100PM_CloseBoard(board));
        }
    }
}
