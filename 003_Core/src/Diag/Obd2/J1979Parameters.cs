/*
 * Holds process-wide OBD-II parameter state: a table of parameter definitions keyed by number,
 * lookup maps, supported-PID flags, and the value ranges and scalings used to read sensor data.
 * The static constructor runs the table loaders and sets defaults before any member is used.
 * AddSupportedParametersForPid expands one PID into the parameter entries it carries, calling
 * GetParamInfo for each one and choosing the two-bank or four-bank mapping from
 * O2SensorLocationPid. SetO2SensorParameterNames and ParseObdConfigurationParameter later rewrite
 * display text and limits on the same shared entries, and GetParamInfo builds its results from
 * those entries.
 */
using System;
using System.Collections.Generic;
using JalvoRix.Shared.Util;

namespace VehicleDiagnostics.Diag.Obd2
{
	public static partial class J1979Parameters
	{
		#region public static declarations		
		/// <summary>
		/// Shared table keyed by parameter number, where derived numbers carry extra bits in the
		/// high byte. For example, 3 | 0x0100 = 259 is the second fuel-system-status entry, and 36
		/// | 0x0100 = 292 is the key whose text SetO2SensorParameterNames sets to an equivalence
		/// ratio. GetParamInfo and AddSupportedParametersForPid add default entries to it at run
		/// time.
		/// </summary>
		public static Dictionary<ushort, ParameterInfo> ParameterDefinitions;
		public static Dictionary<ushort, List<ushort>> PidInfo;
		public static Dictionary<byte, string> ObdMonitorIdNames;
		public static Dictionary<byte, string> Mode06TestIdDescriptions;

		/// <summary>
		/// Selects the O2 layout in AddSupportedParametersForPid: 0x13 uses the two-bank map, 0x1D
		/// uses the four-bank map and also adds the second fuel-trim entries. The constructor sets
		/// it to 0, and with any other value the O2 PIDs add nothing.
		/// </summary>
		public static ushort O2SensorLocationPid;
		/// <summary>
		/// Maps each O2 PID number from the switch in AddSupportedParametersForPid to a
		/// ParameterDefinitions key. Every such PID must be present, because the indexer throws
		/// KeyNotFoundException for a missing one.
		/// </summary>
		public static Dictionary<ushort, ushort> O2SensorParameterNumbersTwoBanks;
		public static Dictionary<ushort, ushort> O2SensorParameterNumbersFourBanks;

		// supported parameters
		public static bool ObdPid41Supported = false;
		public static bool ObdPid21Supported = false;
		public static bool ObdPid30Supported = false;
		public static bool ObdPid31Supported = false;
		public static bool ObdPid4DSupported = false;
		public static bool ObdPid1FSupported = false;
		public static bool ObdPid4ESupported = false;
		/// <summary>
		/// ObdPid13Supported and ObdPid1DSupported choose the naming scheme in
		/// SetO2SensorParameterNames, and when both are true the 13 layout is used.
		/// </summary>
		public static bool ObdPid13Supported = false;
		public static bool ObdPid1DSupported = false;
		public static bool ObdPid4FSupported = false;
		public static bool ObdPid50Supported = false;
		public static bool ObdPid1CSupported = false;
		public static bool ObdPid5FSupported = false;

		// ranges of OBD values
		public static float EquivalenceRatioMinValue = 0;
		/// <summary>
		/// These defaults stay in force until ParseObdConfigurationParameter overwrites them. Each
		/// scaling times the 16-bit maximum gives roughly the max value: 0.0000305 × 65535 ≈ 1.999.
		/// </summary>
		public static float EquivalenceRatioMaxValue = (float)1.999;
		public static float EquivalenceRatioScaling = (float)0.0000305;
		public static float MaxWideRangeO2SensorVoltage = (float)7.999;
		public static float MinWideRangeO2SensorVoltage = 0;
		/// <summary>
		/// 0.000122 × 65535 ≈ 7.995, which is close to the 7.999 maximum above.
		/// </summary>
		public static float WideRangeO2SensorVoltageScaling = (float)0.000122;
		public static float MinWideRangeO2SensorCurrentmA = -128;
		public static float MaxWideRangeO2SensorCurrentmA = 128;
		/// <summary>
		/// 256 / 65536 = 0.00390625 mA per count, covering the symmetric range from -128 to 128.
		/// </summary>
		public static float WideRangeO2SensorCurrentScalingmA = (float)(256.0 / 65536.0);
		/// <summary>
		/// The scaling of 1 means one count per unit, so the raw byte range 0 to 255 is used as is.
		/// </summary>
		public static float IntakeManifoldAbsolutePressueMax = (float)255;
		public static float IntakeManifoldAbsolutePressueMin = (float)0;
		public static float IntakeManifoldAbsolutePressueScaling = (float)1;
		/// <summary>
		/// 0.01 × 65535 = 655.35, matching MassAirflowSensorMaxValue.
		/// </summary>
		public static float MassAirflowSensorMaxValue = (float)655.35;
		public static float MassAirflowSensorScaling = (float)0.01;
		#endregion

		#region auto-implemented properties
		/// <summary>
		/// The constructor sets these to Two_Banks, Unknown, false and false.
		/// </summary>
		public static O2SensorLayout O2SensorConfig { get; set; }
		public static EngineType EngineType { get; set; }
		public static bool CycleMonitorsSupported { get; set; }
		public static bool IsMetricUnits { get; set; }
		#endregion

		#region OBD static constructor
		/// <summary>
		/// Runs once, before the first access to any member of the class.
		/// </summary>
		static J1979Parameters()
		{
			O2SensorLocationPid = 0;

			// The loaders run before anything else so that the tables exist before the defaults
			// are set and before any lookup.
			LoadParamInfo();
			LoadPidInfo();
			LoadMode06TestInfo();
			O2SensorConfig = O2SensorLayout.Two_Banks;
			EngineType = EngineType.Unknown;
			CycleMonitorsSupported = false;
			IsMetricUnits = false;
		}
		#endregion

		#region GetParamInfo()
		/// <summary>
		/// Returns null when ParameterDefinitions is null. For a known id it returns a new
		/// ParameterInfo built from the stored entry; for an unknown id it stores and returns a
		/// default entry.
		/// </summary>
		public static ParameterInfo GetParamInfo(ushort dataId)
		{
			ParameterInfo paramInfo = null;

			if (ParameterDefinitions != null)
			{
				if (ParameterDefinitions.ContainsKey(dataId))
				{
					// return existing info
					paramInfo = new ParameterInfo(ParameterDefinitions[dataId]);
				}
				else
				{
					// add default info for new parampids
					paramInfo = new ParameterInfo(dataId, 0, true, true);
					// On this first request the stored object itself is returned, not a new one
					// built from it, so changes the caller makes land in the table.
					ParameterDefinitions.Add(dataId, paramInfo);
				}
			}

			return paramInfo;
		}
		#endregion

		#region AddSupportedParametersForPid()
		/// <summary>
		/// Appends to paramList the entries that one PID expands to. Unlike GetParamInfo, this
		/// needs ParameterDefinitions to be non-null, and paramList must also be non-null.
		/// </summary>
		public static void AddSupportedParametersForPid(
			ushort pidNum,
			List<ParameterInfo> paramList)
		{
			// create more parameter definitions for new pids
			if (!ParameterDefinitions.ContainsKey(pidNum))
			{
				// Ensures the key exists so the IsDisplayable check below cannot throw.
				ParameterDefinitions.Add(
					pidNum,
					new ParameterInfo(pidNum, 0, true, true));
			}

			// don't add if not displayable
			if (!ParameterDefinitions[pidNum].IsDisplayable)
			{
				// A PID whose entry is not displayable adds nothing to the list.
				return;
			}

			switch (pidNum)
			{
			// fuel system status has individual parameters
			case 3:
				// PID 3 adds the entries for 3 and 3 | 0x0100 = 259.
				paramList.Add(GetParamInfo(pidNum));
				paramList.Add(GetParamInfo(((ushort)(pidNum | 0x0100))));
				break;
			// fuel trims
			case 6:
			case 7:
			case 8:
			case 9:
				paramList.Add(GetParamInfo(pidNum));
				// With four banks, PID 6 adds both 6 and 6 | 0x0100 = 262; with any other layout
				// it adds only 6.
				if (O2SensorLocationPid == 0x1D)
				{
					// a second parameter is added for 4 oxygen sensor banks
					paramList.Add(GetParamInfo(((ushort)(pidNum | 0x0100))));
				}
				break;
			// O2 PIDs are special with 2 parameters per value
			case 20:
			case 21:
			case 22:
			case 23:
			case 24:
			case 25:
			case 26:
			case 27:
			case 36:
			case 37:
			case 38:
			case 39:
			case 40:
			case 41:
			case 42:
			case 43:
			case 52:
			case 53:
			case 54:
			case 55:
			case 56:
			case 57:
			case 58:
			case 59:
				// O2 sensor PIDs map to different parameter numbers for two or four banks
				ParameterInfo paramInfo = null;
				// This stays null when O2SensorLocationPid is neither 0x13 nor 0x1D, and then no
				// entry is added for the PID.
				ushort? actualParamNum = null;
				if (O2SensorLocationPid == 0x13)
				{
					actualParamNum = O2SensorParameterNumbersTwoBanks[pidNum];
				}
				else if (O2SensorLocationPid == 0x1D)
				{
					actualParamNum = O2SensorParameterNumbersFourBanks[pidNum];
				}

				if (actualParamNum != null)
				{
					// PidNumber is written on the stored entry before GetParamInfo runs, so the
					// returned object is built with it. The mapped key must already exist in
					// ParameterDefinitions, or the indexer throws.
					ParameterDefinitions[actualParamNum.Value].PidNumber = pidNum;
					paramInfo = GetParamInfo(actualParamNum.Value);
					paramList.Add(paramInfo);
				}
				break;
			// special status byte for monitors
			case 1:
				paramList.Add(GetParamInfo(pidNum));
				break;
			// special case for multi-value parameters
			case 100:
				// PID 100 expands to five keys: 100, 356, 612, 868 and 1124.
				paramList.Add(GetParamInfo(pidNum));
				paramList.Add(GetParamInfo(((ushort)(pidNum | 0x0100))));
				paramList.Add(GetParamInfo(((ushort)(pidNum | 0x0200))));
				paramList.Add(GetParamInfo(((ushort)(pidNum | 0x0300))));
				paramList.Add(GetParamInfo(((ushort)(pidNum | 0x0400))));
				break;
			// these each have bank-specific variables
			case 85:
			case 86:
			case 87:
			case 88:
				paramList.Add(GetParamInfo(pidNum));
				// This follows the same rule as the fuel trims: PID 85 adds 85, and with four
				// banks it also adds 85 | 0x0100 = 341.
				if (O2SensorLocationPid == 0x1D)
				{
					// a second parameter is added for 4 oxygen sensor banks
					paramList.Add(GetParamInfo(((ushort)(pidNum | 0x0100))));
				}
				break;
			// everything else is just one parameter
			default:
				paramList.Add(GetParamInfo(pidNum));
				break;
			}
		}
		#endregion

		#region SetO2SensorParameterNames()
		/// <summary>
		/// Rewrites DisplayText for the O2 entries to match the sensor layout, with eight sensors
		/// in each group. If neither flag is set, the text is left unchanged. Every key written
		/// here must already exist, or the indexer throws.
		/// </summary>
		internal static void SetO2SensorParameterNames()
		{
			// set descriptions based on the type of vehicle and how many wide or narrow range sensors are available
			// update the descriptions for the 4 different sections in more detail
			if (ObdPid13Supported)
			{
				// narrow range sensors
				ParameterDefinitions[(ushort)(20)].DisplayText = "Short Range Oxygen Voltage Bank 1 Sensor 1";
				ParameterDefinitions[(ushort)(21)].DisplayText = "Short Range Oxygen Voltage Bank 1 Sensor 2";
				ParameterDefinitions[(ushort)(22)].DisplayText = "Short Range Oxygen Voltage Bank 1 Sensor 3";
				ParameterDefinitions[(ushort)(23)].DisplayText = "Short Range Oxygen Voltage Bank 1 Sensor 4";
				ParameterDefinitions[(ushort)(24)].DisplayText = "Short Range Oxygen Voltage Bank 2 Sensor 1";
				ParameterDefinitions[(ushort)(25)].DisplayText = "Short Range Oxygen Voltage Bank 2 Sensor 2";
				ParameterDefinitions[(ushort)(26)].DisplayText = "Short Range Oxygen Voltage Bank 2 Sensor 3";
				ParameterDefinitions[(ushort)(27)].DisplayText = "Short Range Oxygen Voltage Bank 2 Sensor 4";

				// wide range sensors
				ParameterDefinitions[(ushort)(36)].DisplayText = "Wide Range Oxygen Voltage Bank 1 Sensor 1";
				ParameterDefinitions[(ushort)(37)].DisplayText = "Wide Range Oxygen Voltage Bank 1 Sensor 2";
				ParameterDefinitions[(ushort)(38)].DisplayText = "Wide Range Oxygen Voltage Bank 1 Sensor 3";
				ParameterDefinitions[(ushort)(39)].DisplayText = "Wide Range Oxygen Voltage Bank 1 Sensor 4";
				ParameterDefinitions[(ushort)(40)].DisplayText = "Wide Range Oxygen Voltage Bank 2 Sensor 1";
				ParameterDefinitions[(ushort)(41)].DisplayText = "Wide Range Oxygen Voltage Bank 2 Sensor 2";
				ParameterDefinitions[(ushort)(42)].DisplayText = "Wide Range Oxygen Voltage Bank 2 Sensor 3";
				ParameterDefinitions[(ushort)(43)].DisplayText = "Wide Range Oxygen Voltage Bank 2 Sensor 4";

				ParameterDefinitions[(ushort)(52)].DisplayText = "Wide Range Oxygen Current Bank 1 Sensor 1";
				ParameterDefinitions[(ushort)(53)].DisplayText = "Wide Range Oxygen Current Bank 1 Sensor 2";
				ParameterDefinitions[(ushort)(54)].DisplayText = "Wide Range Oxygen Current Bank 1 Sensor 3";
				ParameterDefinitions[(ushort)(55)].DisplayText = "Wide Range Oxygen Current Bank 1 Sensor 4";
				ParameterDefinitions[(ushort)(56)].DisplayText = "Wide Range Oxygen Current Bank 2 Sensor 1";
				ParameterDefinitions[(ushort)(57)].DisplayText = "Wide Range Oxygen Current Bank 2 Sensor 2";
				ParameterDefinitions[(ushort)(58)].DisplayText = "Wide Range Oxygen Current Bank 2 Sensor 3";
				ParameterDefinitions[(ushort)(59)].DisplayText = "Wide Range Oxygen Current Bank 2 Sensor 4";

				// Keys 292–299 and 308–315 are 36–43 and 52–59 with the 0x0100 bit set, and both
				// ranges receive the same equivalence ratio text.
				ParameterDefinitions[(ushort)(292)].DisplayText = "Wide Range Equivalence Ratio Bank 1 Sensor 1";
				ParameterDefinitions[(ushort)(293)].DisplayText = "Wide Range Equivalence Ratio Bank 1 Sensor 2";
				ParameterDefinitions[(ushort)(294)].DisplayText = "Wide Range Equivalence Ratio Bank 1 Sensor 3";
				ParameterDefinitions[(ushort)(295)].DisplayText = "Wide Range Equivalence Ratio Bank 1 Sensor 4";
				ParameterDefinitions[(ushort)(296)].DisplayText = "Wide Range Equivalence Ratio Bank 2 Sensor 1";
				ParameterDefinitions[(ushort)(297)].DisplayText = "Wide Range Equivalence Ratio Bank 2 Sensor 2";
				ParameterDefinitions[(ushort)(298)].DisplayText = "Wide Range Equivalence Ratio Bank 2 Sensor 3";
				ParameterDefinitions[(ushort)(299)].DisplayText = "Wide Range Equivalence Ratio Bank 2 Sensor 4";

				ParameterDefinitions[(ushort)(308)].DisplayText = "Wide Range Equivalence Ratio Bank 1 Sensor 1";
				ParameterDefinitions[(ushort)(309)].DisplayText = "Wide Range Equivalence Ratio Bank 1 Sensor 2";
				ParameterDefinitions[(ushort)(310)].DisplayText = "Wide Range Equivalence Ratio Bank 1 Sensor 3";
				ParameterDefinitions[(ushort)(311)].DisplayText = "Wide Range Equivalence Ratio Bank 1 Sensor 4";
				ParameterDefinitions[(ushort)(312)].DisplayText = "Wide Range Equivalence Ratio Bank 2 Sensor 1";
				ParameterDefinitions[(ushort)(313)].DisplayText = "Wide Range Equivalence Ratio Bank 2 Sensor 2";
				ParameterDefinitions[(ushort)(314)].DisplayText = "Wide Range Equivalence Ratio Bank 2 Sensor 3";
				ParameterDefinitions[(ushort)(315)].DisplayText = "Wide Range Equivalence Ratio Bank 2 Sensor 4";
			}
			else if (ObdPid1DSupported)
			{
				// narrow range sensors
				ParameterDefinitions[(ushort)(20)].DisplayText = "Short Range Oxygen Voltage Bank 1 Sensor 1";
				ParameterDefinitions[(ushort)(21)].DisplayText = "Short Range Oxygen Voltage Bank 1 Sensor 2";
				ParameterDefinitions[(ushort)(22)].DisplayText = "Short Range Oxygen Voltage Bank 2 Sensor 1";
				ParameterDefinitions[(ushort)(23)].DisplayText = "Short Range Oxygen Voltage Bank 2 Sensor 2";
				ParameterDefinitions[(ushort)(24)].DisplayText = "Short Range Oxygen Voltage Bank 3 Sensor 1";
				ParameterDefinitions[(ushort)(25)].DisplayText = "Short Range Oxygen Voltage Bank 3 Sensor 2";
				ParameterDefinitions[(ushort)(26)].DisplayText = "Short Range Oxygen Voltage Bank 4 Sensor 1";
				ParameterDefinitions[(ushort)(27)].DisplayText = "Short Range Oxygen Voltage Bank 4 Sensor 2";

				// wide range sensors
				ParameterDefinitions[(ushort)(36)].DisplayText = "Wide Range Oxygen Voltage Bank 1 Sensor 1";
				ParameterDefinitions[(ushort)(37)].DisplayText = "Wide Range Oxygen Voltage Bank 1 Sensor 2";
				ParameterDefinitions[(ushort)(38)].DisplayText = "Wide Range Oxygen Voltage Bank 2 Sensor 1";
				ParameterDefinitions[(ushort)(39)].DisplayText = "Wide Range Oxygen Voltage Bank 2 Sensor 2";
				ParameterDefinitions[(ushort)(40)].DisplayText = "Wide Range Oxygen Voltage Bank 3 Sensor 1";
				ParameterDefinitions[(ushort)(41)].DisplayText = "Wide Range Oxygen Voltage Bank 3 Sensor 2";
				ParameterDefinitions[(ushort)(42)].DisplayText = "Wide Range Oxygen Voltage Bank 4 Sensor 1";
				ParameterDefinitions[(ushort)(43)].DisplayText = "Wide Range Oxygen Voltage Bank 4 Sensor 2";

				ParameterDefinitions[(ushort)(52)].DisplayText = "Wide Range Oxygen Current Bank 1 Sensor 1";
				ParameterDefinitions[(ushort)(53)].DisplayText = "Wide Range Oxygen Current Bank 1 Sensor 2";
				ParameterDefinitions[(ushort)(54)].DisplayText = "Wide Range Oxygen Current Bank 2 Sensor 1";
				ParameterDefinitions[(ushort)(55)].DisplayText = "Wide Range Oxygen Current Bank 2 Sensor 2";
				ParameterDefinitions[(ushort)(56)].DisplayText = "Wide Range Oxygen Current Bank 3 Sensor 1";
				ParameterDefinitions[(ushort)(57)].DisplayText = "Wide Range Oxygen Current Bank 3 Sensor 2";
				ParameterDefinitions[(ushort)(58)].DisplayText = "Wide Range Oxygen Current Bank 4 Sensor 1";
				ParameterDefinitions[(ushort)(59)].DisplayText = "Wide Range Oxygen Current Bank 4 Sensor 2";

				// In this branch, four banks of two sensors are used, so 294 becomes Bank 2 Sensor
				// 1 instead of Bank 1 Sensor 3.
				ParameterDefinitions[(ushort)(292)].DisplayText = "Wide Range Equivalence Ratio Bank 1 Sensor 1";
				ParameterDefinitions[(ushort)(293)].DisplayText = "Wide Range Equivalence Ratio Bank 1 Sensor 2";
				ParameterDefinitions[(ushort)(294)].DisplayText = "Wide Range Equivalence Ratio Bank 2 Sensor 1";
				ParameterDefinitions[(ushort)(295)].DisplayText = "Wide Range Equivalence Ratio Bank 2 Sensor 2";
				ParameterDefinitions[(ushort)(296)].DisplayText = "Wide Range Equivalence Ratio Bank 3 Sensor 1";
				ParameterDefinitions[(ushort)(297)].DisplayText = "Wide Range Equivalence Ratio Bank 3 Sensor 2";
				ParameterDefinitions[(ushort)(298)].DisplayText = "Wide Range Equivalence Ratio Bank 4 Sensor 1";
				ParameterDefinitions[(ushort)(299)].DisplayText = "Wide Range Equivalence Ratio Bank 4 Sensor 2";

				ParameterDefinitions[(ushort)(308)].DisplayText = "Wide Range Equivalence Ratio Bank 1 Sensor 1";
				ParameterDefinitions[(ushort)(309)].DisplayText = "Wide Range Equivalence Ratio Bank 1 Sensor 2";
				ParameterDefinitions[(ushort)(310)].DisplayText = "Wide Range Equivalence Ratio Bank 2 Sensor 1";
				ParameterDefinitions[(ushort)(311)].DisplayText = "Wide Range Equivalence Ratio Bank 2 Sensor 2";
				ParameterDefinitions[(ushort)(312)].DisplayText = "Wide Range Equivalence Ratio Bank 3 Sensor 1";
				ParameterDefinitions[(ushort)(313)].DisplayText = "Wide Range Equivalence Ratio Bank 3 Sensor 2";
				ParameterDefinitions[(ushort)(314)].DisplayText = "Wide Range Equivalence Ratio Bank 4 Sensor 1";
				ParameterDefinitions[(ushort)(315)].DisplayText = "Wide Range Equivalence Ratio Bank 4 Sensor 2";
			}
		}
		#endregion

		#region ParseObdConfigurationParameter()
		/// <summary>
		/// Applies a configuration reply to the shared ranges and scalings. Only a reply of exactly
		/// six data bytes is used; byte 0 is not read, and byte 1 selects which configuration
		/// follows.
		/// </summary>
		public static void ParseObdConfigurationParameter(VcommResponse convertedResponse)
		{
			if (convertedResponse.DataBytes.Length == 6)
			{
				// combination configuration
				if (convertedResponse.DataBytes[1] == OBDCommands.OBD2_PID_4F)
				{
					// A zero byte leaves the current maximum and scaling in place, and this rule
					// holds for each of bytes 2 to 5 in this branch.
					if (convertedResponse.DataBytes[2] != 0)
					{
						// The raw byte becomes the maximum, so a byte of 2 gives 2.0 in place of
						// the 1.999 default.
						EquivalenceRatioMaxValue = convertedResponse.DataBytes[2];
						// (2 << 15) - 1 = 65535.
						EquivalenceRatioScaling = Conversion.ParseOneByteScaledLinear(convertedResponse.DataBytes[2], 1, (2 << 15) - 1, 0);

						// update equivalence ratio parameters based on configuration data
						ParameterDefinitions[(ushort)(292)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(293)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(294)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(295)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(296)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(297)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(298)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(299)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(308)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(309)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(310)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(311)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(312)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(313)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(314)].MaxValue = EquivalenceRatioMaxValue;
						ParameterDefinitions[(ushort)(315)].MaxValue = EquivalenceRatioMaxValue;
					}

					if (convertedResponse.DataBytes[3] != 0)
					{
						// Only MaxValue changes here, so the voltage minimum keeps its earlier
						// value.
						MaxWideRangeO2SensorVoltage = (float)(convertedResponse.DataBytes[3]);
						WideRangeO2SensorVoltageScaling = Conversion.ParseOneByteScaledLinear(convertedResponse.DataBytes[3], 1, (2 << 15) - 1, 0);

						// update O2 voltage sensor values
						ParameterDefinitions[(ushort)(36)].MaxValue = MaxWideRangeO2SensorVoltage;
						ParameterDefinitions[(ushort)(37)].MaxValue = MaxWideRangeO2SensorVoltage;
						ParameterDefinitions[(ushort)(38)].MaxValue = MaxWideRangeO2SensorVoltage;
						ParameterDefinitions[(ushort)(39)].MaxValue = MaxWideRangeO2SensorVoltage;
						ParameterDefinitions[(ushort)(40)].MaxValue = MaxWideRangeO2SensorVoltage;
						ParameterDefinitions[(ushort)(41)].MaxValue = MaxWideRangeO2SensorVoltage;
						ParameterDefinitions[(ushort)(42)].MaxValue = MaxWideRangeO2SensorVoltage;
						ParameterDefinitions[(ushort)(43)].MaxValue = MaxWideRangeO2SensorVoltage;
					}

					if (convertedResponse.DataBytes[4] != 0)
					{
						MaxWideRangeO2SensorCurrentmA = (float)(convertedResponse.DataBytes[4]);
						// The current range is symmetric, so a byte of 100 gives a range from -100
						// to 100 mA.
						MinWideRangeO2SensorCurrentmA = MaxWideRangeO2SensorCurrentmA * (-1);
						// 2 << 14 = 32768.
						WideRangeO2SensorCurrentScalingmA = Conversion.ParseOneByteScaledLinear(convertedResponse.DataBytes[4], 1, (2 << 14), 0);

						// update O2 current sensor values
						ParameterDefinitions[(ushort)(52)].MinValue = MinWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(53)].MinValue = MinWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(54)].MinValue = MinWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(55)].MinValue = MinWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(56)].MinValue = MinWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(57)].MinValue = MinWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(58)].MinValue = MinWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(59)].MinValue = MinWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(52)].MaxValue = MaxWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(53)].MaxValue = MaxWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(54)].MaxValue = MaxWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(55)].MaxValue = MaxWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(56)].MaxValue = MaxWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(57)].MaxValue = MaxWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(58)].MaxValue = MaxWideRangeO2SensorCurrentmA;
						ParameterDefinitions[(ushort)(59)].MaxValue = MaxWideRangeO2SensorCurrentmA;
					}

					if (convertedResponse.DataBytes[5] != 0)
					{
						// The byte is scaled by 10, so 30 gives 300, and only key 11 has its limit
						// updated.
						IntakeManifoldAbsolutePressueMax = (float)(convertedResponse.DataBytes[5] * 10);
						IntakeManifoldAbsolutePressueScaling = Conversion.ParseOneByteScaledLinear(convertedResponse.DataBytes[5], 10, 255, 0);

						// update max pressure in ObdPid0B
						ParameterDefinitions[(ushort)(11)].MaxValue = IntakeManifoldAbsolutePressueMax;
					}
				}
				// mass air flow configuration
				else if (convertedResponse.DataBytes[1] == OBDCommands.OBD2_PID_50)
				{
					// Unlike the branch above, this one has no zero check, so a byte of 0 sets the
					// maximum to 0. Only the two static fields change, and no ParameterDefinitions
					// entry is touched.
					MassAirflowSensorMaxValue = (float)(convertedResponse.DataBytes[2] * 10);
					MassAirflowSensorScaling = Conversion.ParseOneByteScaledLinear(convertedResponse.DataBytes[2], 10, (2 << 15) - 1, 0);
				}
			}
		}
		#endregion
	}
}
