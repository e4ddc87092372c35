/*
 * Plain JSON shape for a user's site: an id, a name, a postal address, a contact, an email, phone
 * numbers with their type references, a status code and location fields, all public and left unset
 * by the constructor.
 */
using Newtonsoft.Json;


namespace VehicleDiagnostics
{
    [JsonObject]
    public class JsonUserSite
    {
        public int siteId;
        public string siteName;
        public string addressLine1;
        public string addressLine2;
        public string emailAddress;
        public string phoneNumber;
        public string alternativePhoneNumber;
        public string phoneNumberTypeRef;
        public string alternativePhoneNumberTypeRef;
        public string contactName;
        public string statusCd;
        public string zipCode;
        public string state;
        public string stateCd;
        public string city;

        public JsonUserSite()
        {
        }
    }
}
