/*
 * Describes a vehicle bus protocol as a name, connector pin set, baud rate, CAN flags and
 * initialization type, built from an ELM327 protocol number. GetBusProtocol does the mapping: it
 * switches on the number and fills a fresh instance through an object initializer. Every static
 * shortcut property calls it, so each read yields a new, independent object. Numbers outside the
 * handled cases give null, and the constructor sets the defaults kept by entries that do not
 * override them.
 */
using System;
using JalvoRix.Shared;


namespace VehicleDiagnostics.Diag
{
    /// <summary>
    /// Name, InitType and the CAN flags have protected setters, so outside this class and its
    /// subclasses they are fixed by GetBusProtocol's initializers; Pins and Baud stay publicly
    /// writable on the returned instance.
    /// </summary>
    public class BusProtocol
    {
        /// <summary>
        /// These two texts are the only values GetBusProtocol puts in InitType; the ISO 9141 and
        /// both ISO 14230 entries use them, and all other entries keep the constructor's empty
        /// string.
        /// </summary>
        public const string FAST_INIT = "Fast Initialization";
        public const string FIVE_BAUD_INIT = "Five Baud Initialization";

        public string Name { get; protected set; }

        public BusPin Pins { get; set; }

        public BusProtocol.BaudRate Baud { get; set; }

        public bool IsCAN { get; protected set; }

        /// <summary>
        /// True only together with IsCAN, for the 11-bit CAN entries; 29-bit CAN and every non-CAN
        /// protocol leave it false, so test IsCAN before relying on it.
        /// </summary>
        public bool IsCAN_11_Bit { get; protected set; }

        public string InitType { get; protected set; }

        public enum BaudRate : uint
        {
            BR_9600 = 9600, BR_10400 = 10400, BR_41600 = 41666, BR_500Kbps = 500000, BR_33Kbps = 33333, BR_125Kbps = 125000, BR_250Kbps = 250000
        }

        public enum BusPin : uint
        {
            J1962_PIN_2 = 0x0002, J1962_PINS_2_10 = 0x020A, J1962_PINS_7_15 = 0x0700, J1962_PINS_6_14 = 0x060E, J1962_PINS_3_11 = 0x030B,
            J1962_PINS_12_13 = 0x0C0D, J1962_PIN_1 = 0x0100, J1962_UNDEF = 0xFFFF
        }

        /// <summary>
        /// Values stored in Name. ISO14230 holds "KWP2000", and each 29-bit variant has its own
        /// name, while both ISO 14230 entries share one name and differ only by InitType.
        /// </summary>
        public static class ProtocolNames
        {
            public const string J1850PWM = "J1850PWM";
            public const string J1850VPW = "J1850VPW";
            public const string ISO9141 = "ISO9141";
            public const string ISO14230 = "KWP2000";
            public const string ISO15765 = "ISO15765";
            public const string ISO11898 = "CAN";
            public const string SW_ISO11898 = "SW_CAN";
            public const string SW_ISO15765 = "SW_ISO15765";
            public const string ISO15765_29_BIT = "ISO15765 29 Bit";
            public const string ISO11898_29_BIT = "CAN 29 Bit";
            public const string SW_ISO11898_29_BIT = "SW_CAN 29 Bit";
            public const string SW_ISO15765_29_BIT = "SW_ISO15765 29 Bit";
        }

        /// <summary>
        /// Returns a new instance per call. Example: ELM327Defines.ISO14230_FAST_INIT gives Name
        /// "KWP2000", J1962_PINS_7_15, BR_10400 and the fast init text; any unmapped byte falls to
        /// default and returns null, so callers must check.
        /// </summary>
        public static BusProtocol GetBusProtocol(byte protocolNumber)
        {
            switch (protocolNumber)
            {
                case ELM327Defines.J1850PWM:
                    return new BusProtocol() { Name = ProtocolNames.J1850PWM, Pins = BusPin.J1962_PINS_2_10, Baud = BaudRate.BR_41600 };

                case ELM327Defines.J1850VPW:
                    return new BusProtocol() { Name = ProtocolNames.J1850VPW, Pins = BusPin.J1962_PIN_2, Baud = BaudRate.BR_10400 };

                case ELM327Defines.ISO9141:
                    return new BusProtocol() { Name = ProtocolNames.ISO9141, Pins = BusPin.J1962_PINS_7_15, Baud = BaudRate.BR_10400, InitType = FIVE_BAUD_INIT };

                case ELM327Defines.ISO14230_FIVE_BAUD:
                    return new BusProtocol() { Name = ProtocolNames.ISO14230, Pins = BusPin.J1962_PINS_7_15, Baud = BaudRate.BR_10400, InitType = FIVE_BAUD_INIT };

                case ELM327Defines.ISO14230_FAST_INIT:
                    return new BusProtocol() { Name = ProtocolNames.ISO14230, Pins = BusPin.J1962_PINS_7_15, Baud = BaudRate.BR_10400, InitType = FAST_INIT };

                // CAN cases: the 11/29-bit choice is carried by IsCAN_11_Bit and, for 29 bit, by a
                // distinct Name; the single-wire variants below switch to J1962_PIN_1 and
                // BR_33Kbps.
                case ELM327Defines.ISO15765_11_BIT:
                    return new BusProtocol() { Name = ProtocolNames.ISO15765, Pins = BusPin.J1962_PINS_6_14, Baud = BaudRate.BR_500Kbps, IsCAN = true, IsCAN_11_Bit = true };
                case ELM327Defines.ISO15765_29_BIT:
                    return new BusProtocol() { Name = ProtocolNames.ISO15765_29_BIT, Pins = BusPin.J1962_PINS_6_14, Baud = BaudRate.BR_500Kbps, IsCAN = true, IsCAN_11_Bit = false };
                case ELM327Defines.ISO11898_11_BIT:
                    return new BusProtocol() { Name = ProtocolNames.ISO11898, Pins = BusPin.J1962_PINS_6_14, Baud = BaudRate.BR_500Kbps, IsCAN = true, IsCAN_11_Bit = true };
                case ELM327Defines.ISO11898_29_BIT:
                    return new BusProtocol() { Name = ProtocolNames.ISO11898_29_BIT, Pins = BusPin.J1962_PINS_6_14, Baud = BaudRate.BR_500Kbps, IsCAN = true, IsCAN_11_Bit = false };
                case ELM327Defines.SW_ISO15765_11_BIT:
                    return new BusProtocol() { Name = ProtocolNames.SW_ISO15765, Pins = BusPin.J1962_PIN_1, Baud = BaudRate.BR_33Kbps, IsCAN = true, IsCAN_11_Bit = true };
                case ELM327Defines.SW_ISO15765_29_BIT:
                    return new BusProtocol() { Name = ProtocolNames.SW_ISO15765_29_BIT, Pins = BusPin.J1962_PIN_1, Baud = BaudRate.BR_33Kbps, IsCAN = true, IsCAN_11_Bit = false };

                default:
                    return null;
            }
        }

        /// <summary>
        /// Each shortcut property calls GetBusProtocol on every get, so two reads return different
        /// objects; == compares references here, and changing Pins or Baud on one does not affect
        /// the other.
        /// </summary>
        public static BusProtocol J1850_PWM
        {
            get { return BusProtocol.GetBusProtocol(ELM327Defines.J1850PWM); }
        }

        public static BusProtocol J1850_VPW
        {
            get { return BusProtocol.GetBusProtocol(ELM327Defines.J1850VPW); }
        }

        public static BusProtocol ISO_9141
        {
            get { return BusProtocol.GetBusProtocol(ELM327Defines.ISO9141); }
        }

        public static BusProtocol ISO_14230_5Baud
        {
            get { return BusProtocol.GetBusProtocol(ELM327Defines.ISO14230_FIVE_BAUD); }
        }

        public static BusProtocol ISO_14230_Fast
        {
            get { return BusProtocol.GetBusProtocol(ELM327Defines.ISO14230_FAST_INIT); }
        }

        public static BusProtocol ISO_15765_11
        {
            get { return BusProtocol.GetBusProtocol(ELM327Defines.ISO15765_11_BIT); }
        }

        public static BusProtocol ISO_15765_29
        {
            get { return BusProtocol.GetBusProtocol(ELM327Defines.ISO15765_29_BIT); }
        }

        public static BusProtocol ISO_11898_11
        {
            get { return BusProtocol.GetBusProtocol(ELM327Defines.ISO11898_11_BIT); }
        }

        public static BusProtocol ISO_11898_29
        {
            get { return BusProtocol.GetBusProtocol(ELM327Defines.ISO11898_29_BIT); }
        }

        public static BusProtocol SW_ISO_15765_11
        {
            get { return BusProtocol.GetBusProtocol(ELM327Defines.SW_ISO15765_11_BIT); }
        }

        public static BusProtocol SW_ISO_15765_29
        {
            get { return BusProtocol.GetBusProtocol(ELM327Defines.SW_ISO15765_29_BIT); }
        }

        /// <summary>
        /// Defaults kept by every case that does not set them: not CAN, not 11-bit, empty InitType.
        /// </summary>
        public BusProtocol()
        {
            this.IsCAN = false;
            this.IsCAN_11_Bit = false;
            this.InitType = String.Empty;
        }
        /// <summary>
        /// Joins Name and InitType with a space, e.g. "KWP2000 Fast Initialization"; entries
        /// without an init type end with a trailing space, as in "ISO15765 ".
        /// </summary>
        public override string ToString()
        {
            return Name + " " + InitType;
        }

    }
}
