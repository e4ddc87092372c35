/*
 * Defines the command objects sent to the device, each serialised by Newtonsoft.Json into an
 * object whose "command" property comes first. Every other public field becomes a property named
 * after the field. A subclass fixes the command name and a timeout in its base call; the default
 * timeout is 5000. Flags are sent as the strings "true"/"false" rather than JSON booleans.
 */
using System;

using Newtonsoft.Json;
namespace VehicleDiagnostics.BelroVio
{
    [JsonObject]
    public class AE_Command : ICommand
    {
        /// <summary>
        /// Order -2 puts "command" ahead of fields that have no explicit order, so it is the first
        /// property written.
        /// </summary>
        [JsonProperty(Order = -2)]
        public string command;

        [JsonIgnore]
        public string CommandJson 
        {
            // Serialises the full object, including the fields of any subclass, and returns null
            // if serialisation throws.
            get
            {
                try
                {
                    return JsonConvert.SerializeObject(this);
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                // Copies matching JSON properties onto this instance; fields missing from the JSON
                // keep their current values.
                JsonConvert.PopulateObject(value, this);
            }
        }
        /// <summary>
        /// Marked JsonIgnore so the timeout is kept with the command but never sent to the device.
        /// </summary>
        [JsonIgnore]
        public int Timeout { get; set; }

        /// <summary>
        /// Marked JsonIgnore because it only wraps the command field, which is already serialised
        /// under its lowercase name.
        /// </summary>
        [JsonIgnore]
        public string Command
        {
            get
            {
                return command;
            }
            set
            {
                command = value;
            }
        }
        public AE_Command(string _command, int _timeout = 5000)
        {
            this.Command = _command;
            this.Timeout = _timeout;
        }
    }

    [JsonObject]
    public class CallbackResponseCmd : AE_Command
    {
        public string result;
        public CallbackResponseCmd(string _command, bool _result)
            : base(_command) 
        {
            // Example: new CallbackResponseCmd("x", true) serialises to
            // {"command":"x","result":"true"}; the flag is sent as a string.
            this.result = _result ? "true" : "false";
        }

    }

    [JsonObject]
    public class ClearLogFilesCommand : AE_Command
    {       
        public string system_command;

        /// <summary>
        /// Has a much longer timeout (500000) than other commands, and sends system_command
        /// "clear_logs".
        /// </summary>
        public ClearLogFilesCommand() : base("embedded_system_command", 500000)
        {
            this.system_command = "clear_logs";
        }
    }

    [JsonObject]
    public class IssCallbackResponseCmd : CallbackResponseCmd
    {
        /// <summary>
        /// Adds the data string to the result reply; the ISS callbacks use this form to answer the
        /// device.
        /// </summary>
        public string data;
        public IssCallbackResponseCmd(string _command, bool _result, string _data)
            : base(_command, _result)
        {
            this.data = _data;
        }
    }

    [JsonObject]
    public class SendMessageResponse : AE_Command
    {
        public string value;
        /// <summary>
        /// Carries the user's answer to a message box under "value".
        /// </summary>
        public SendMessageResponse(string _value)
            : base("message_box_response")
        {
            this.value = _value;
        }
    }


    [JsonObject]
    public class DefaultSettingsCommand : AE_Command
    {
        public DefaultSettingsCommand() : base("default_settings", 60000) { }
    }

    [JsonObject]
    public class SetInterfaceType : AE_Command
    {
        public string interface_type;
        public SetInterfaceType(string _type)
            : base("set_interface_type") 
        {
            this.interface_type = _type;
        }
    }

    [JsonObject]
    public class SetInitializationType : AE_Command
    {
        public string initialization_type;
        public SetInitializationType(string _type)
            : base("set_initialization_type") 
        {
            this.initialization_type = _type;
        }
    }

    [JsonObject]
    public class SetUnitsCommand : AE_Command
    {
        public string units;
        public SetUnitsCommand(string _type)
            : base("set_units", 6000) 
        {
            this.units = _type;
        }

    }

    [JsonObject]
    public class SetVinCommand : AE_Command
    {
        public string vin;
        public SetVinCommand(string _vin)
            : base("set_vin", 120000) 
        {
            // The VIN is upper-cased before it is sent; for example "1abc" becomes "1ABC".
            this.vin = _vin.ToUpper();
        }

    }

    [JsonObject]
    public class SetVehicleMake : AE_Command
    {
        public string make;
        public SetVehicleMake(string _make)
            : base("set_vehicle_make", 60000) 
        {
            this.make = _make;
        }
    }

    [JsonObject]
    public class SetVehicleModel : AE_Command
    {
        public string model;
        public SetVehicleModel(string _model)
            : base("set_vehicle_model", 60000)
        {
            this.model = _model;
        }
    }

    [JsonObject]
    public class SetVehicleYear : AE_Command
    {
        public string year;
        public SetVehicleYear(string _year)
            : base("set_vehicle_year", 60000)
        {
            this.year = _year;
        }
    }

    [JsonObject]
    public class SetVehicleEngineType : AE_Command
    {
        public string engine;
        public SetVehicleEngineType(string _engine)
            : base("set_engine_type", 60000)
        {
            this.engine = _engine;
        }
    }

    [JsonObject]
    public class SetVehicleProductLine : AE_Command
    {
        public string product_line;
        public SetVehicleProductLine(string _productLine)
            : base("set_product_line", 60000)
        {
            this.product_line = _productLine;
        }
    }

    [JsonObject]
    public class SetVehicleTransmission : AE_Command
    {
        public string transmission;
        public SetVehicleTransmission(string _transmission)
            : base("set_transmission", 60000)
        {
            this.transmission = _transmission;
        }
    }

    [JsonObject]
    public class SetVehicleTransferCase : AE_Command
    {
        public string transfer_case;
        public SetVehicleTransferCase(string _transferCase)
            : base("set_transfer_case", 20000)
        {
            this.transfer_case = _transferCase;
        }
    }

    [JsonObject]
    public class RetrieveVinCommand : AE_Command
    {
        public RetrieveVinCommand() : base("retrieve_vin", 60000) { }
    }

    [JsonObject]
    public class ConnectVehicleCommand : AE_Command
    {
        public string system;
        public ConnectVehicleCommand(string _system)
            : base("connect_to_vehicle", 100000) 
        {
            this.system = _system;
        }
    }

    [JsonObject]
    public class DisconnectSystemCommand : AE_Command
    {
        public DisconnectSystemCommand()
            : base("disconnect_from_vehicle", 20000) { }
    }

    [JsonObject]
    public class RetrieveDtcsCommand : AE_Command
    {
        public string systems;
        public string enhanced_freeze_frame, dtc_status_cleared, dtc_status_history;
        /// <summary>
        /// The field is written to the JSON as "dtc_status_notran".
        /// </summary>
        [JsonProperty("dtc_status_notran")]
        public string dtc_status_not_ran;

        /// <summary>
        /// Chains to the string constructor with "all" for a vehicle-wide scan or "current"
        /// otherwise. The four flags then replace its "false" defaults. For example, bool true
        /// becomes "True" and then "true".
        /// </summary>
        public RetrieveDtcsCommand(ScanningOptions scanningOptions)
            : this(scanningOptions.isVehicleWideScan ? "all" : "current")
        {
            this.enhanced_freeze_frame = scanningOptions.readEnhancedFreezeFrame.ToString().ToLower();
            this.dtc_status_cleared = scanningOptions.scanClearedCodes.ToString().ToLower();
            this.dtc_status_history = scanningOptions.scanHistoryDtcs.ToString().ToLower();
            this.dtc_status_not_ran = scanningOptions.scanNotRanSinceCodesClearedDtcs.ToString().ToLower();
        }

        /// <summary>
        /// A scan built from a system string alone sends every status flag as "false".
        /// </summary>
        public RetrieveDtcsCommand(string _systems)
            : base("retrieve_dtcs", 120000) 
        {
            this.systems = _systems;
            this.enhanced_freeze_frame = "false";
            this.dtc_status_cleared = "false";
            this.dtc_status_history = "false";
            this.dtc_status_not_ran = "false";
        }
    }

    [JsonObject]
    public class ClearDtcsCommand : AE_Command
    {
        public string systems;
        /// <summary>
        /// The constructor's system argument is sent under the "systems" property.
        /// </summary>
        public ClearDtcsCommand(string _system)
            : base("clear_dtcs", 60000) 
        {
            this.systems = _system;
        }
    }


    [JsonObject]
    public class RetrieveTestInfoCommand : AE_Command
    {
        public RetrieveTestInfoCommand() : base("retrieve_onboardtest_information", 60000) { }
    }
}
