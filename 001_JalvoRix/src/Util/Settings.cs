/*
 * Wraps Xamarin.Essentials Preferences as string settings, and stores per-device values under keys
 * made of a prefix and the device address, so each device's nickname and last connect date are
 * kept apart.
 */
using System;
using Xamarin.Essentials;

namespace JalvoRix.Util
{
    /**
     * App settings kept in Preferences: device nicknames and last connect dates by device address.
     */
    public class Settings : ISettings
    {
        const string DEVICE_NICKNAME_KEY = "device_nickname_";
        const string DEVICE_LAST_CONNECT_DATE_KEY = "device_last_connect_date_";

        public static Settings Instance { get; } = new Settings();

        public string Get(string key, string defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        public void Set(string key, string value)
        {
            Preferences.Set(key, value);
        }

        public string GetDeviceNickName(string address, string name)
        {
            // A device never renamed has no stored key, so the name passed in comes back.
            return Get(DEVICE_NICKNAME_KEY + address, name);
        }

        public void SetDeviceNickName(string address, string nickname)
        {
            Set(DEVICE_NICKNAME_KEY + address, nickname);
        }

        public string GetLastConnectDate(string address)
        {
            return Get(DEVICE_LAST_CONNECT_DATE_KEY + address, string.Empty);
        }

        public string SetLastConnectDate(string address)
        {
            // The same text is stored and returned, day first with a 24-hour clock, so the caller
            // can pass on exactly what was saved.
            string lastConnectDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            Set(DEVICE_LAST_CONNECT_DATE_KEY + address, lastConnectDate);
            return lastConnectDate;
        }
    }
}
