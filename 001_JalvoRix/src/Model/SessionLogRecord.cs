/*
 * Models a per-session activity log for JSON: a record with a random numeric id wraps the shop,
 * user, app and device details and an ordered list of actions. Each action stamps its creation
 * time, and each small subclass fixes a snake_case action name through the base constructor. Only
 * a masked form of the VIN is written out.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace JalvoRix.Model
{
    [JsonObject]
    public class SessionLogRecord
    {
        public long sessionLogId { get; set; }
        public SessionLog sessionLog { get; set; }

        /// <summary>
        /// Excluded from JSON so the actions are serialized only once; null when sessionLog is
        /// null.
        /// </summary>
        [JsonIgnore]
        public List<LoggedAction> Actions
        {
            get => sessionLog?.actions;
        }

        public SessionLogRecord()
        {
            // The 32-bit GUID hash is read as unsigned before widening, so the id always lies
            // between 0 and 4294967295; a hash of -1 becomes 4294967295.
            sessionLogId = (uint)Guid.NewGuid().GetHashCode();
            sessionLog = new SessionLog();
        }
    }

    [JsonObject]
    public class SessionLog
    {
        public string shopname { get; set; }
        public string siteId { get; set; }
        public string userId { get; set; }
        public string appVersion { get; set; }
        public string clientInfo { get; set; }
        
        /// <summary>
        /// Excluded from JSON; the VIN leaves the object only through maskedVin.
        /// </summary>
        [JsonIgnore]
        public string vin { get; set; }
        public string vciId { get; set; }
        public string vciVersion { get; set; }
        public string deviceDescription { get; set; }
        public string scanDate { get; set; }
        public List<LoggedAction> actions { get; set; }

        /// <summary>
        /// A 17-character VIN keeps its first 11 characters plus "000000", which is 17 again; any
        /// other length, or null, passes through unmasked. The setter writes straight into vin, so
        /// a deserialized log holds the masked value there.
        /// </summary>
        public string maskedVin
        {
            get => vin?.Length == 17 ? vin.Substring(0,11) + "000000" : vin;
            set => vin = value;
        }

        /// <summary>
        /// Empty-string defaults keep every serialized text field non-null, except vin.
        /// </summary>
        public SessionLog()
        {
            actions = new List<LoggedAction>();
            scanDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            shopname = string.Empty;
            siteId = string.Empty;
            userId = string.Empty;
            appVersion = string.Empty;
            clientInfo = string.Empty;
            vciId = string.Empty;
            vciVersion = string.Empty;
            deviceDescription = string.Empty;
        }
    }


    [JsonObject]
    public class LoggedAction
    {
        /// <summary>
        /// Uses the same local day/month/year format as scanDate; the result fields start empty for
        /// the caller to fill.
        /// </summary>
        public LoggedAction()
        {
            actionDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            systemName = string.Empty;
            result = string.Empty;
            resultResponse = string.Empty;
            actionName = string.Empty;
        }

        /// <summary>
        /// Chained to the parameterless constructor so the timestamp and empty defaults are set
        /// before the name.
        /// </summary>
        public LoggedAction(string _actionName) : this()
        {
            actionName = _actionName;
        }

        public string actionName { get; set; }
        public string systemName { get; set; }
        public string result { get; set; }
        public string resultResponse { get; set; }
        public string actionDate { get; set; }
    }

    /// <summary>
    /// The subclasses only fix actionName and add no fields, so each one serializes exactly like a
    /// LoggedAction with that name.
    /// </summary>
    [JsonObject]
    public class ActionConnectToSystem : LoggedAction
    {
        public ActionConnectToSystem() : base("connect_to_system") { }
    }

    [JsonObject]
    public class ActionDisconnectFromSystem : LoggedAction
    {
        public ActionDisconnectFromSystem() : base("disconnect_from_system") { }
    }

    [JsonObject]
    public class ActionConnectToDevice : LoggedAction
    {
        public ActionConnectToDevice() : base("connect_to_device") { }
    }

    [JsonObject]
    public class ActionDisconnectFromDevice : LoggedAction
    {
        public ActionDisconnectFromDevice() : base("disconnect_from_device") { }
    }

    [JsonObject]
    public class ActionReadTroubleCodes : LoggedAction
    {
        public ActionReadTroubleCodes() : base("read_trouble_codes") { }
    }

    [JsonObject]
    public class ActionClearTroubleCodes : LoggedAction
    {
        public ActionClearTroubleCodes() : base("clear_trouble_codes") { }
    }

    [JsonObject]
    public class ActionCancelCurrentAction : LoggedAction
    {
        public ActionCancelCurrentAction() : base("cancel_current_action") { }
    }

    [JsonObject]
    public class ActionSettingVin : LoggedAction
    {
        public ActionSettingVin() : base("setting_vin") { }
    }

    [JsonObject]
    public class ActionReadingVin : LoggedAction
    {
        public ActionReadingVin() : base("reading_vin") { }
    }

    [JsonObject]
    public class ActionVehicleDetailsFromVin : LoggedAction
    {
        public ActionVehicleDetailsFromVin() : base("vehicle_details_from_vin") { }
    }

    [JsonObject]
    public class ActionUserSetMake : LoggedAction
    {
        public ActionUserSetMake() : base("user_set_make") { }
    }

    [JsonObject]
    public class ActionUserSetModel : LoggedAction
    {
        public ActionUserSetModel() : base("user_set_model") { }
    }

    [JsonObject]
    public class ActionUserSetYear : LoggedAction
    {
        public ActionUserSetYear() : base("user_set_year") { }
    }

    [JsonObject]
    public class ActionUserSetEngine : LoggedAction
    {
        public ActionUserSetEngine() : base("user_set_engine") { }
    }

    [JsonObject]
    public class ActionUserSetTransmission : LoggedAction
    {
        public ActionUserSetTransmission() : base("user_set_transmission") { }
    }

    [JsonObject]
    public class ActionUserSetProductLine : LoggedAction
    {
        public ActionUserSetProductLine() : base("user_set_product_line") { }
    }

    [JsonObject]
    public class ActionUserSetTransfercase : LoggedAction
    {
        public ActionUserSetTransfercase() : base("user_set_transfercase") { }
    }

    [JsonObject]
    public class ActionLossOfComm : LoggedAction
    {
        public ActionLossOfComm() : base("loss_of_comm") { }
    }
}
