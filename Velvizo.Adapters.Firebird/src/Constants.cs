using System.Globalization;

namespace Velvizo.Adapters.Firebird
{
    /// <summary>
    /// Values shared by the SQL builders.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Numbers in SQL text are written without group separators, whatever the thread culture.
        /// </summary>
        public static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
    }
}
