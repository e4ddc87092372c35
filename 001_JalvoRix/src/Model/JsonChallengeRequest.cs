/*
 * Carries a challenge request: OEM ID, ECU challenge, session ID and tool identity, as public
 * fields that get serialized.
 */
using Newtonsoft.Json;
using JalvoRix.Shared;

namespace JalvoRix.Model
{
    public class JsonChallengeRequest
    {
        public string oemID;
        public string ecuChallenge;
        public string sessionID;
        public string toolMfgUUID;
        public string toolModelUUID;
        public string toolSerial;
    }
}
