// Stand-in for Microsoft.Win32.Registry, used by the tests only: on Linux the real Registry
// throws PlatformNotSupportedException. It keeps keys and values in memory; the program itself
// uses the real registry.
namespace Microsoft.Win32
{
    public static class Registry
    {
        private static readonly Dictionary<string, Dictionary<string, object>> keys = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Null when the key is absent, defaultValue when only the value is, as the real one answers.
        /// </summary>
        public static object? GetValue(string keyName, string? valueName, object? defaultValue)
        {
            if (!keys.TryGetValue(keyName, out var values))
            {
                return null;
            }
            return values.TryGetValue(valueName ?? "", out var value) ? value : defaultValue;
        }

        public static void SetValue(string keyName, string? valueName, object value)
        {
            if (!keys.TryGetValue(keyName, out var values))
            {
                keys[keyName] = values = new(StringComparer.OrdinalIgnoreCase);
            }
            values[valueName ?? ""] = value;
        }

        /// <summary>
        /// Empties the stand-in, so that each test starts on a missing key.
        /// </summary>
        public static void Clear()
        {
            keys.Clear();
        }
    }
}
