/*
 * Builds OBD-II request strings as lowercase hex. Each ObdCommand holds the request text
 * (CommandJson), the mode with 0x40 set (Command, the form of a positive reply) and a
 * negative-reply prefix of "7F" plus the mode. Subclasses fix the mode, optional PID and Timeout
 * for specific requests, taking byte values from two constant classes. ToString returns the
 * request text.
 */
namespace VehicleDiagnostics.Diag.Obd2
{
    public class ObdCommand : ICommand
    {
        public string CommandJson { get; set; }

        public string Command { get; set; }

        public string NegativeResponse { get; set; }

        /// <summary>
        /// Inquiry wait time in milliseconds.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Returns null for an instance built with the parameterless constructor.
        /// </summary>
        public override string ToString()
        {
            return CommandJson;
        }

        /// <summary>
        /// Example: mode 0x03 gives CommandJson "03", Command "43" and NegativeResponse "7F03".
        /// </summary>
        public ObdCommand(byte mode)
        {
            CommandJson = string.Format("{0:x2}", mode);
            // ORing in 0x40 equals adding it only while bit 6 of the mode is clear, which holds
            // for the modes 0x01..0x0A defined below.
            Command = string.Format("{0:x2}", ((byte)EObdProccessingSequence.DDC | mode));
            // The literal "7F" stays uppercase while the mode is formatted lowercase. For example,
            // mode 0x0A gives "7F0a".
            NegativeResponse = string.Format("7F{0:x2}", mode);
        }

        /// <summary>
        /// Example: mode 0x01 with pid 0x41 gives "0141" and "4141". A subfunction of 0x05 appends
        /// "05" to both strings.
        /// </summary>
        public ObdCommand(byte mode, byte pid, byte? subfunction = null)
        {
            NegativeResponse = string.Format("7F{0:x2}", mode);

            if (subfunction == null)
            {
                CommandJson = string.Format("{0:x2}{1:x2}", mode, pid);
                Command = string.Format("{0:x2}{1:x2}", ((byte)EObdProccessingSequence.DDC | mode), pid);
            }
            else
            {
                CommandJson = string.Format("{0:x2}{1:x2}{2:x2}", mode, pid, subfunction);
                Command = string.Format("{0:x2}{1:x2}{2:x2}", ((byte)EObdProccessingSequence.DDC | mode), pid, subfunction);
            }
        }

        /// <summary>
        /// Leaves all three strings null and Timeout at 0.
        /// </summary>
        public ObdCommand() { }

        public enum EObdProccessingSequence : byte
        {
            DDC = 0x40, // positive response offset added to the request mode
            /// <summary>
            /// Same value as the "7F" literal used for NegativeResponse.
            /// </summary>
            EDC = 0x7F  // negative response
        }
    }

    public static class Constants
    {
        public const byte Mode01 = 0x01;
        public const byte Mode03 = 0x03;
        public const byte Mode04 = 0x04;
        public const byte Mode06 = 0x06;
        public const byte Mode07 = 0x07;
        public const byte Mode09 = 0x09;
        public const byte PID_Monitor_Status = 0x01;
        public const byte PID_Monitor_Cycle_Status = 0x41;
        public const byte PID_VIN = 0x02;
    }

    public static class OBDCommands
    {
        public const byte OBD2_MODE_01 = 0x01;
        public const byte OBD2_MODE_02 = 0x02;
        public const byte OBD2_MODE_03 = 0x03;
        public const byte OBD2_MODE_04 = 0x04;
        public const byte OBD2_MODE_06 = 0x06;
        public const byte OBD2_MODE_07 = 0x07;
        public const byte OBD2_MODE_09 = 0x09;
        public const byte OBD2_MODE_0A = 0x0A;
        public const byte OBD2_MODE_41 = 0x41; // mode $01 PID $41: monitor status this drive cycle
        public const byte OBD2_PID_00 = 0x00;
        public const byte OBD2_PID_02 = 0x02;
        public const byte OBD2_PID_4F = 0x4F;
        public const byte OBD2_PID_50 = 0x50;
    }

    /// <summary>
    /// Defines an OBD Mode $04 request.
    /// </summary>
    public class ClearCodesCommand : ObdCommand
    {
        public ClearCodesCommand() : base(Constants.Mode04)
        { }
    }

    /// <summary>
    /// Defines an OBD Mode $03 request.
    /// </summary>
    public class ActiveCodesCommand : ObdCommand
    {
        public ActiveCodesCommand() : base(Constants.Mode03)
        { }
    }

    /// <summary>
    /// Defines an OBD Mode $07 request.
    /// </summary>
    public class PendingCodesCommand : ObdCommand
    {
        public PendingCodesCommand() : base(Constants.Mode07)
        { }
    }

    /// <summary>
    /// Defines a permanent codes request.
    /// </summary>
    public class PermanentCodesCommand : ObdCommand
    {
        /// <summary>
        /// Mode 0x0A yields the strings "0a", "4a" and "7F0a".
        /// </summary>
        public PermanentCodesCommand() : base(OBDCommands.OBD2_MODE_0A)
        { }
    }

    /// <summary>
    /// Defines an OBD Mode $01 PID $01 request.
    /// </summary>
    public class MonitorStatusCommand : ObdCommand
    {
        public MonitorStatusCommand() : base(Constants.Mode01, Constants.PID_Monitor_Status)
        {
            // Commands that never set Timeout keep the default of 0.
            Timeout = 250; // msec
        }
    }

    /// <summary>
    /// Defines an OBD Mode $01 PID $41 request.
    /// </summary>
    public class MonitorCycleStatusCommand : ObdCommand
    {
        public MonitorCycleStatusCommand() : base(Constants.Mode01, Constants.PID_Monitor_Cycle_Status)
        {
            Timeout = 250; // msec
        }
    }

    public class MonitorTestResultCommand : ObdCommand
    {
        /// <summary>
        /// mtId becomes the PID byte. For example, 0x21 gives "0621" with reply form "4621".
        /// </summary>
        public MonitorTestResultCommand(byte mtId) : base(Constants.Mode06, mtId)
        {
            Timeout = 250; // msec
        }
    }

    public class FreezeFrameDtcCommand : ObdCommand
    {
        /// <summary>
        /// Mode 01 PID 02 gets a longer 1000 ms timeout than the 250 ms monitor requests.
        /// </summary>
        public FreezeFrameDtcCommand() : base(Constants.Mode01, OBDCommands.OBD2_PID_02)
        {
            Timeout = 1000; // msec
        }
    }

    /// <summary>
    /// Defines an OBD Mode $09 PID $02 request.
    /// </summary>
    public class ObdVinCommand : ObdCommand
    {
        public ObdVinCommand() : base(Constants.Mode09, Constants.PID_VIN)
        { }
    }
}
