using System.Globalization;

namespace Velvizo.Adapters.PostgreSql
{
    /// <summary>
    /// The catalogue text behind these numbers is hidden; each lookup gives only a marker naming
    /// its number, such as "#4138".
    /// </summary>
    internal static class ProtectedStrings
    {
        public static string Get(int id)
        {
            return "#" + id.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Nothing to set up: the hidden strings are markers.
    /// </summary>
    internal static class ModuleInitializer
    {
        public static void Initialize()
        {
        }
    }
}
