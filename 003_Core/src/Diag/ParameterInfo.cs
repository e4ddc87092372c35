/*
 * Describes one diagnostic parameter: its identifiers, display text, data length, units in both
 * systems, range, graph scaling and category, plus an untyped slot for its current data. Units
 * picks the imperial or SI text at each read from the static UseImperialUnits switch. Three
 * constructors cover a full definition, a copy of another instance and a bare placeholder built
 * from an identifier.
 */
using System;

using JalvoRix.Shared;

namespace VehicleDiagnostics.Diag
{
	public class ParameterInfo
	{
		protected string imperialUnits, siUnits;

        /// <summary>
        /// Static and mutable, so changing it switches Units for every instance at once.
        /// </summary>
        public static bool UseImperialUnits = true;

        public string Units
		{
			get { return (UseImperialUnits ? this.imperialUnits : this.siUnits); }
		}
		public string ImperialUnits
		{
			get { return this.imperialUnits; }
		}
		public string SIUnits
		{
			get { return this.siUnits; }
		}
        public ushort DidNumber { get; protected set; }
        public ushort PidNumber { get; set; }
        public string DisplayText { get; set; }
        public string FullName { get; set; }
        public int DataLength { get; protected set; }
        public bool IsDisplayable { get; protected set; }
        public bool IsGraphable { get; protected set; }
        public string Category { get; protected set; }
        public ParameterType Type { get; set; }

        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public double GraphScaling { get; set; }

        public object ParameterData { get; set; }

        //Parameter Information constructor
        public ParameterInfo(ushort did, string displayText, int dataLength, string _imperialUnits = "",
                string _siUnits = "", bool _displayable = true, bool _isGraphable = false, ParameterType _type = ParameterType.Numeric, 
                string _category = "Generic Powertrain", ushort? pid = null, string _fullName = "", double _minRange = 0.0, double _maxRange = 0.0,
                double _graphingScaling = 1)
        {
            this.DidNumber = did;
            this.DisplayText = displayText;
            // A null or empty full name falls back to the display text.
            this.FullName = String.IsNullOrEmpty(_fullName) ? displayText : _fullName;
            this.DataLength = dataLength;
            this.imperialUnits = _imperialUnits;
            this.siUnits = _siUnits;
            this.IsDisplayable = _displayable;
            this.Type = _type;
            this.MinValue = _minRange;
            this.MaxValue = _maxRange;
            this.GraphScaling = _graphingScaling;
            this.ParameterData = null;
            this.Category = _category;
            this.IsGraphable = _isGraphable;
            // Without an explicit pid, the PID is the low byte of the DID; for example, did 0x010C
            // gives pid 0x0C.
            this.PidNumber = pid == null ? (ushort)(DidNumber & 0xFF) : (ushort)pid;
        }

        /// <summary>
        /// Copies every field; ParameterData is assigned by reference, so both instances point at
        /// the same data object.
        /// </summary>
        public ParameterInfo(ParameterInfo vehParameter)
        {
            this.DisplayText = vehParameter.DisplayText;
            this.FullName = vehParameter.FullName;
            this.DataLength = vehParameter.DataLength;
            this.imperialUnits = vehParameter.imperialUnits;
            this.siUnits = vehParameter.siUnits;
            this.IsDisplayable = vehParameter.IsDisplayable;
            this.Type = vehParameter.Type;
            this.MinValue = vehParameter.MinValue;
            this.MaxValue = vehParameter.MaxValue;
            this.GraphScaling = vehParameter.GraphScaling;
            this.DidNumber = vehParameter.DidNumber;
            this.PidNumber = vehParameter.PidNumber;
            this.ParameterData = vehParameter.ParameterData;
            this.Category = vehParameter.Category;
            this.IsGraphable = vehParameter.IsGraphable;
        }

        /// <summary>
        /// Placeholder for an unknown DID: DisplayText is "Parameter " plus the decimal DID (268
        /// gives "Parameter 268"), and, unlike the full constructor, a missing pid keeps the whole
        /// DID. FullName, Type, the range and GraphScaling keep their defaults (null, the enum's
        /// zero value, 0, 0).
        /// </summary>
        public ParameterInfo(ushort did, int dataLength = 0, bool isDisplayable = true, bool isGraphable = true, ushort? pid = null)
        {
            this.DidNumber = did;
            this.DisplayText = "Parameter " + did.ToString();
            this.DataLength = dataLength;
            this.imperialUnits = "";
            this.siUnits = "";
            this.IsDisplayable = isDisplayable;
            this.ParameterData = null;
            this.IsGraphable = isGraphable;
            this.Category = "Generic Powertrain";
            this.PidNumber = pid == null ? DidNumber : (ushort)pid;
        }
	}
}
