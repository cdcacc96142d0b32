using System.Text.Json;

namespace Common.Cryptography
{
    /// <summary>
    /// Turns small objects into a string for the prefs store and back (JSON; enum keys by name).
    /// </summary>
    public static class Storage
    {
        public static string SerializeToString(object value)
        {
            return JsonSerializer.Serialize(value, value.GetType());
        }

        public static T Deserialize<T>(string data)
        {
            return JsonSerializer.Deserialize<T>(data);
        }
    }
}
