/*
 * Models one OBD-II emission monitor as a display name, a status text and a status bit. Alongside
 * it sit the byte positions, bit masks, names and status strings used to describe monitors. The
 * constructor derives Continuous by comparing the name with the three continuous monitor names.
 * The extension methods then split a monitor list on that flag into continuous and non-continuous
 * lists.
 */
using System;

namespace VehicleDiagnostics.Diag.Obd2
{
    using JalvoRix.Shared;

    public class EmissionMonitor
    {
        #region CONSTANTS

        #region Byte Numbers
        public const int CONTINUOUS_TESTS_BYTE = 3;
        public const int NON_CONTINUOUS_TESTS_SUPPORTED_BYTE = 4;
        public const int NON_CONTINUOUS_TESTS_STATUS_BYTE = 5;
        /// <summary>
        /// MIL_STATUS_FLAG sits among the byte numbers but is a bit mask, not a byte position.
        /// </summary>
        public const byte MIL_STATUS_FLAG = 0x80;

        public const byte DTC_STATUS_BYTE = 2;
        #endregion

        public const byte VEHICLE_TYPE_FLAG = 0x08;

        public const byte VEHICLE_TYPE_BYTE = 3;

        #region Indexes
        /// <summary>
        /// Several masks repeat the same bit (MISFIRE_FLAG, CATALYST_FLAG and NMHC_CATALYST_FLAG
        /// are all 0x01), so a mask identifies a monitor only together with the byte it is applied
        /// to.
        /// </summary>
        public const byte MISFIRE_FLAG = 0x01;
        public const byte FUEL_SYSTEM_FLAG = 0x02;
        public const byte COMPONENTS_FLAG = 0x04;
        public const byte MISFIRE_STATUS_FLAG = 0x10;
        public const byte FUEL_SYSTEM_STATUS_FLAG = 0x20;
        public const byte COMPONENTS_STATUS_FLAG = 0x40;

        public const byte CATALYST_FLAG = 0x01;
        public const byte HEATED_CATALYST_FLAG = 0x02;
        public const byte EVAP_SYSTEM_FLAG = 0x04;
        public const byte SECONDARY_AIR_FLAG = 0x08;
        public const byte O2_SENSOR_FLAG = 0x20;
        public const byte O2_SENSOR_HEATER_FLAG = 0x40;
        public const byte EGR_SPARK_FLAG = 0x80;

        public const byte NMHC_CATALYST_FLAG = 0x01;
        public const byte NOX_ABSORBER_FLAG = 0x02;
        public const byte BOOST_PRESSURE_FLAG = 0x08;
        public const byte EXHAUST_GAS_SENSOR_FLAG = 0x20;
        public const byte PM_FILTER_FLAG = 0x40;
        public const byte EGR_COMPRESSION_FLAG = 0x80;
        #endregion

        #region Monitor Names
        public const string CATALYST = "Catalyst Monitoring";
        public const string HEATED_CATALYST = "Heated Catalyst Monitoring";
        public const string EVAP_SYSTEM = "Evaporative System Monitoring";
        public const string SECONDARY_AIR = "Secondary Air System Monitoring";
        public const string O2_SENSOR = "Oxygen Sensor Monitoring";
        public const string EGR_SPARK = "EGR System Monitoring";
        public const string AC_SYSYTEM_REFRIGERANT = "A/C System Refrigerant Monitoring";
        public const string O2_SENSOR_HEATER = "Oxygen Sensor Heater Monitoring";

        public const string NMHC_CATALYST = "NMHC Catalyst Monitoring";
        public const string NOX_ABSORBER = "NOx Absorber Monitoring";
        public const string BOOST_PRESSURE = "Boost Pressure System Monitoring";
        public const string EXHAUST_GAS_SENSOR = "Exhaust Gas Sensor Monitoring";
        public const string PM_FILTER = "PM Filter Monitoring";
        /// <summary>
        /// EGR_SPARK and EGR_COMPRESSION hold the same text, so by Name alone these two monitors
        /// cannot be told apart.
        /// </summary>
        public const string EGR_COMPRESSION = "EGR System Monitoring";
        #endregion

        #region Continuous Monitors
        /// <summary>
        /// Only these three names make ContinuousMonitorName return true; the match is exact and
        /// case-sensitive.
        /// </summary>
        public const string MISFIRE = "Misfire Monitoring";
        public const string FUEL_SYSTEM = "Fuel System Monitoring";
        public const string COMPONENTS = "Comprehensive Component Monitoring";
        #endregion

        public const string COMPLETE = "Complete";
        public const string NOT_SUPPORTED = "Not Supported";
        public const string NOT_COMPLETED = "Not Completed";
        public const string DISABLED = "Disabled";

        #endregion

        public string Name { get; set; }    //MonitorName

        public string Status { get; set; }  //Status
        
        public byte StatusBit { get; set; }  // status bit within byte

        public bool Continuous { get; set; }

        //Creates new monitors
        public EmissionMonitor(string name, byte statusBit)
            : this(name, statusBit, EmissionMonitor.DISABLED)
        {
        }

        /// <summary>
        /// A call with just a name and a status bit binds to the two-argument constructor, which
        /// passes Disabled, so a two-argument call yields Disabled, not Not Supported. A null name
        /// becomes "Unknown" before Continuous is computed from it, so such a monitor is never
        /// continuous.
        /// </summary>
        public EmissionMonitor(string name, byte statusBit, string status = EmissionMonitor.NOT_SUPPORTED)
        {
            this.Name = name ?? "Unknown";
            this.StatusBit = statusBit;
            this.Status = status;
            this.Continuous = this.Name.ContinuousMonitorName();
        }

    }

    public static class EmissionMonitorExt
    {
        /// <summary>
        /// Exact string equality with the three continuous names; a null name returns false.
        /// </summary>
        public static bool ContinuousMonitorName(this string name)
        {
            return name == EmissionMonitor.MISFIRE || name == EmissionMonitor.FUEL_SYSTEM || name == EmissionMonitor.COMPONENTS;
        }

        /// <summary>
        /// Builds a new list holding the continuous monitors in their original order; the source
        /// list is not modified, and an empty input gives an empty list.
        /// </summary>
        public static System.Collections.Generic.List<EmissionMonitor> GetContinuousMonitors(this System.Collections.Generic.List<EmissionMonitor> monitors)
        {
            System.Collections.Generic.List<EmissionMonitor> contMonitor = new System.Collections.Generic.List<EmissionMonitor>();
            foreach (EmissionMonitor monitor in monitors)
            {
                if (monitor.Continuous)
                {
                    contMonitor.Add(monitor);
                }
            }

            return contMonitor;
        }

        /// <summary>
        /// Complement of GetContinuousMonitors: the same order-preserving copy, keeping monitors
        /// whose Continuous flag is false, so the two results together hold each entry exactly
        /// once.
        /// </summary>
        public static System.Collections.Generic.List<EmissionMonitor> GetNonContinuousMonitors(this System.Collections.Generic.List<EmissionMonitor> monitors)
        {
            System.Collections.Generic.List<EmissionMonitor> contMonitor = new System.Collections.Generic.List<EmissionMonitor>();
            foreach (EmissionMonitor monitor in monitors)
            {
                if (!monitor.Continuous)
                {
                    contMonitor.Add(monitor);
                }
            }

            return contMonitor;
        }

    }
}
