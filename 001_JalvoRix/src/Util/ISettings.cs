/*
 * String key-value settings: Get takes a fallback value, Set writes.
 */
namespace JalvoRix.Util
{
    public interface ISettings
    {
        string Get(string key, string defaultValue);

        void Set(string key, string value);
    }
}
