using System;
using Velvizo.Database.Interfaces;

namespace Velvizo.ModelerEngine.Common
{
    /// <summary>
    /// Miscellaneous routines related to all modeler engines.
    /// </summary>
    internal static class CommonTools
    {
        /// <summary>
        /// Throws an exception if the cursor does not return any rows.
        /// </summary>
        public static void CursorNextRequired(ICursor cursor, string messageOnFail)
        {
            // Next advances the cursor, so when this returns normally the cursor is already
            // positioned on the first row.
            if (!cursor.Next())
            {
                throw new System.InvalidOperationException(messageOnFail);
            }
        }

        /// <summary>
        /// Throws an exception if the cursor does not return any rows.
        /// </summary>
        public static void CursorNextRequired(ICursor cursor, string template, object arg0)
        {
            if (!cursor.Next())
            {
                // The template is formatted with the current culture, and only when the cursor has
                // no row.
                throw new System.InvalidOperationException(string.Format(template, arg0));
            }
        }
    }
}
