/*
 * Supplies canned device data for a demo mode. It exposes a battery voltage that drifts randomly
 * on each read, plus fixed init and settings records in two flavours chosen by a boolean: enhanced
 * or plain OBD. The static selectors DeviceInitInfo and DeviceSettingsInfo each dispatch to one
 * builder per flavour. Each builder returns a newly built object on every call. The OBD settings
 * start from VehicleConnection defaults and override only two version strings.
 */
using System;
using System.Collections.Generic;

namespace VehicleDiagnostics.DemoDevice
{
    public abstract class DemoDeviceData
    {

        public bool isEnhanced = false;

        /// <summary>
        /// Starting voltage. Every read of BatteryVoltage overwrites this field, so it always holds
        /// the last value reported.
        /// </summary>
        protected double batteryVoltage = 12.6;
        /// <summary>
        /// Reading this property has a side effect: each get moves the stored voltage, so two reads
        /// in a row can return different strings.
        /// </summary>
        public string BatteryVoltage
        {
            get
            {
                // rand.Next(21) yields 0..20, so the step is -0.10..+0.10 V in 0.01 increments.
                // Math.Clamp keeps the result within 12.0..14.4. Example: 12.6 with Next returning
                // 3 gives 12.6 - 0.07 = 12.53; at 14.4 any positive step is clamped back to 14.4.
                batteryVoltage = Math.Clamp(batteryVoltage + (rand.Next(21) - 10) / 100.0, 12.0, 14.4);
                // N2 gives two decimals and uses the current culture's separators, and the width 2
                // is always exceeded. Example: 12.53 becomes "12.53" under an English culture.
                return String.Format("{0,2:N2}", batteryVoltage);
            }
        }

        /// <summary>
        /// A single Random, created once for the type and shared by every instance and subclass,
        /// drives all voltage drift.
        /// </summary>
        protected static Random rand = new Random();

        /// <summary>
        /// Protected, so only subclasses can create instances.
        /// </summary>
        protected DemoDeviceData() { }

        /// <summary>
        /// True selects the enhanced record and false selects the OBD record. Unlike
        /// DeviceSettingsInfo, this parameter has no default.
        /// </summary>
        public static JsonDeviceInitInfo DeviceInitInfo(bool isEnhanced)
        {
            return isEnhanced ? DeviceInitInfoEnhanced() : DeviceInitInfoObd();
        }

        /// <summary>
        /// Returns a newly built record on each call, so a caller that mutates it does not affect
        /// later calls.
        /// </summary>
        public static JsonDeviceInitInfo DeviceInitInfoEnhanced()
        {
            return new JsonDeviceInitInfo()
            {
                Key = "<DEVICE_KEY>",
                IsAuthenticationRequired = false,
                IsAssigned = true,
                IsDeveloperBuild = true,
                NumOfflineUsesRemaining = 1599,
                SerialNumber = "3797",
                ProtocolVersion = "4"
            };
        }

        /// <summary>
        /// The OBD flavour has an empty Key, a smaller offline-use count, and different serial and
        /// protocol version strings.
        /// </summary>
        public static JsonDeviceInitInfo DeviceInitInfoObd()
        {
            return new JsonDeviceInitInfo()
            {
                Key = string.Empty,
                IsAuthenticationRequired = false,
                IsAssigned = true,
                IsDeveloperBuild = true,
                NumOfflineUsesRemaining = 100,
                SerialNumber = "225510179315",
                ProtocolVersion = "OBDLinkMX + r2.0"
            };
        }

        /// <summary>
        /// The default of true means a call with no argument gets the enhanced settings.
        /// </summary>
        public static JsonDeviceSettingsInfo DeviceSettingsInfo(bool isEnhanced = true)
        {
            return isEnhanced ? DeviceSettingsInfoEnhanced() : DeviceSettingsInfoObd();
        }

        /// <summary>
        /// Each selected value (InterfaceType, InitializationType, Units) appears in its matching
        /// list. YearList runs newest first, from 2021 down to 2003, and MakeList starts with the
        /// generic entry.
        /// </summary>
        public static JsonDeviceSettingsInfo DeviceSettingsInfoEnhanced()
        {
            return new JsonDeviceSettingsInfo()
            {
                DiagnosticInterfaceVersion = "49",
                ProtocolVersion = "4",
                ScantoolVersion = "DEMO_18.3.46.1",
                InterfaceType = "Auto Detect",
                InterfaceTypeList = new List<string>(){
                    "J1850 PWM",
                    "J1850 VPW",
                    "CAN",
                    "CAN (29-Bit)",
                    "ISO9141-2",
                    "KWP2000",
                    "Auto Detect"
                },
                InitializationType = "OBD-II Compliant",
                InitializationTypeList = new List<string>(){
                    "OBD-II Compliant",
                    "Non-OBD-II Only",
                    "KWP2000 Forced ECM Init",
                    "CAN Physical Addressing"
                },
                Units = "English",
                UnitsList = new List<string>(){
                    "English",
                    "Metric"
                },
                YearList = new List<string>(){
                    "2021",
                    "2020",
                    "2019",
                    "2018",
                    "2017",
                    "2016",
                    "2015",
                    "2014",
                    "2013",
                    "2012",
                    "2011",
                    "2010",
                    "2009",
                    "2008",
                    "2007",
                    "2006",
                    "2005",
                    "2004",
                    "2003"},
                MakeList = new List<string>(){
                    "Generic OBD-II",
                    "Acura",
                    "Alfa Romeo",
                    "Audi",
                    "Aston Martin",
                    "Bentley",
                    "BMW",
                    "Buick",
                    "Cadillac",
                    "Chevrolet",
                    "Chrysler",
                    "Citroen",
                    "Daewoo",
                    "Dodge",
                    "Eagle",
                    "Fiat",
                    "Ferrari",
                    "Ford",
                    "Ford Of Europe",
                    "GMC",
                    "Geo",
                    "Holden",
                    "Honda",
                    "Hummer",
                    "Hyundai",
                    "Infiniti",
                    "Isuzu",
                    "Jaguar",
                    "Jeep",
                    "Kia",
                    "Lamborghini",
                    "Land Rover",
                    "Lexus",
                    "Lincoln",
                    "Lotus",
                    "Maserati",
                    "Mazda",
                    "Mercedes Benz",
                    "Mercury",
                    "Mitsubishi",
                    "MINI",
                    "Nissan",
                    "Oldsmobile",
                    "Opel",
                    "Panoz",
                    "Plymouth",
                    "Pontiac",
                    "Porsche",
                    "Peugeot",
                    "Renault",
                    "Rolls Royce",
                    "SAAB",
                    "Saleen",
                    "Saturn",
                    "Scion",
                    "Seat",
                    "Skoda",
                    "SMART",
                    "Subaru",
                    "Suzuki",
                    "Toyota",
                    "Toyota of Europe",
                    "Vauxhall",
                    "Volkswagen",
                    "Volvo",
                    "Workhorse"}
            };
        }

        public static JsonDeviceSettingsInfo DeviceSettingsInfoObd()
        {
            // Everything except the two version strings below comes from
            // VehicleConnection.GetDefaultDeviceSettings.
            var deviceSettings = VehicleConnection.GetDefaultDeviceSettings();
            deviceSettings.ProtocolVersion = "OBDLinkMX + r2.0";
            deviceSettings.ScantoolVersion = "DEMO_STN2255v5.3.1";
            return deviceSettings;
        }

    }
}
