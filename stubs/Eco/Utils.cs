// Stands in for the game server's utilities.
using System.Globalization;

namespace Eco.Shared.Utils
{
    public static class DictionaryExtensions
    {
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new() =>
            dictionary.GetOrAdd(key, () => new TValue());

        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory)
        {
            if (!dictionary.TryGetValue(key, out var value))
                dictionary[key] = value = factory();
            return value;
        }
    }

    public static class Text
    {
        public static string Int(int number) => number.ToString(CultureInfo.InvariantCulture);

        public static string Num(float number) => number.ToString(CultureInfo.InvariantCulture);
    }
}
