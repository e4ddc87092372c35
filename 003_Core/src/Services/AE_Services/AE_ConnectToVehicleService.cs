using JalvoRix.Shared;
using Newtonsoft.Json;
using System;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    public class AE_ConnectToVehicleService : AE_BaseService<ConnectVehicleResponse>
    {
        private bool progressUpdateReceived = false;
        private AE_Client aeClient;
        public AE_ConnectToVehicleService(string system, AE_Client _interface, ILogger logger = null) : base(new ConnectVehicleCommand(system), _interface, logger, VehicleDiagnostics.ServiceType.SEND_RECEIVE)
        {
            aeClient = _interface;
            _interface.OnSystemConnectUpdate += ConnectSystemProgressUpdate;
            _interface.OnObdIINotifyUpdate += ObdIIProgressUpdate;
            _interface.OnEnhancedSystemNotifyUpdate += EnhancedSystemProgressUpdate;
        }

        protected override void ConvertResponse()
        {
            ConvertedResponse = JsonConvert.DeserializeObject<ConnectVehicleResponse>(Response);

            //Convert the vehicle connected response
            if (!ConvertedResponse.result.Equals("true"))
            {
                ResultMessage = ConvertedResponse.message;
                Result = -1;
                return;
            }

            //Set the index as the position of the sensor in the array list
            for (ushort i = 0; i < ConvertedResponse.sensors.Count; i++)
            {
                ConvertedResponse.sensors[i].index = i.ToString();
            }

            //Sort the Data Logger sensor alphabetically by sensor name
            ConvertedResponse.sensors.Sort(delegate (ResponseSensor x, ResponseSensor y)
            {
                return x.name.CompareTo(y.name);
            });

            ResultMessage = "Successfully connected to vehicle";
        }

        /// <summary>
        /// Repeats the receive while DIAGNOSTIC_ACTIVE comes back and a system connect, OBD-II or
        /// enhanced system update has arrived since the last wait. A DIAGNOSTIC_ACTIVE with no
        /// update since then is returned as it is.
        /// </summary>
        protected override int ReceiveServiceResponse()
        {
            bool checkForCommResp = true;                                       //For cymerio there are two responses coming back one is the the checksum progress update

            while (checkForCommResp)                                            //The other is the connect_vehicle response, so we need to handle this
            {                                                                   //by checking for a "connect_vehicle" and not reporting a comm error
                base.ReceiveServiceResponse();                                  //at a "connect_vehicle_progress" message

                if (Result == (int)JsonServiceResponse.DIAGNOSTIC_ACTIVE)                                   //Comm Time out                
                {
                    if (progressUpdateReceived)
                    {
                        progressUpdateReceived = false;
                        // Result is reset before waiting again, so a stale DIAGNOSTIC_ACTIVE
                        // cannot end the next pass.
                        Result = -1;
                        continue;
                    }
                }

                break;
            }
            // Removes all three handlers attached in the constructor, so updates arriving after
            // this no longer set the flag.
            aeClient.OnSystemConnectUpdate -= ConnectSystemProgressUpdate;
            aeClient.OnObdIINotifyUpdate -= ObdIIProgressUpdate;
            aeClient.OnEnhancedSystemNotifyUpdate -= EnhancedSystemProgressUpdate;
            return Result;
        }

        protected void ConnectSystemProgressUpdate(string systemProgressUpdate)
        {
            progressUpdateReceived = true;
        }

        private void EnhancedSystemProgressUpdate(object sender, NotifyUpdate enhancedSystemNotifyUpdate)
        {
            progressUpdateReceived = true;
        }

        private void ObdIIProgressUpdate(object sender, NotifyUpdate obdIINotifyUpdate)
        {
            progressUpdateReceived = true;
        }
    }
}
