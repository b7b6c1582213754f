using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Transport;
using Velvizo.Extensibility.Operation;

using static Velvizo.ModelerEngine.Transport.SolutionDbBuilder;

using System;
using System.Runtime.Serialization;

namespace Velvizo.ModelerEngine.Modules
{
    /// <summary>
    /// Serializable module record with module text and package metadata.
    /// </summary>
    [Serializable]
    [DataContract]
    internal sealed class ModuleRecord
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string TextCode { get; set; }

        [DataMember]
        public long PackageId { get; set; }

        [DataMember]
        public string PackageName { get; set; }

        [DataMember]
        public string ModuleName { get; set; }

        /// <summary>
        /// Reads a module record from the solution database.
        /// </summary>
        /// <param name="db">Open database connection.</param>
        /// <param name="moduleId">Module identifier.</param>
        /// <returns>Module record with source code and package metadata.</returns>
        public static ModuleRecord ReadFromSolution(IConnection db, long moduleId)
        {
            long tableId = GetTableId(TablesEnum.Module);
            using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
            {
                PrepareCursor(moduleId, cursor);
                // Throws when the module row is missing, so ReturnModuleData never runs on an
                // empty cursor.
                CommonTools.CursorNextRequired(cursor, "Module definition not found. Module ID = {0}.");

                return ReturnModuleData(moduleId, cursor);
            }
        }

        /// <summary>
        /// Attempts to read a module record from the solution database.
        /// </summary>
        /// <param name="db">Open database connection.</param>
        /// <param name="moduleId">Module identifier.</param>
        /// <param name="record">Module record when found; null when not found.</param>
        /// <returns>True when the module exists.</returns>
        public static bool TryLoad(IConnection db, long moduleId, out ModuleRecord record)
        {
            long tableId = GetTableId(TablesEnum.Module);
            using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
            {
                PrepareCursor(moduleId, cursor);

                if (cursor.Next())
                {
                    record = ReturnModuleData(moduleId, cursor);
                    return true;
                }

                record = null;
                return false;
            }
        }

        /// <summary>
        /// Adds base fields 1 and 2 (ID and compressed text) and filters on field 1, so the cursor
        /// yields at most the one module with this ID.
        /// </summary>
        private static void PrepareCursor(long moduleId, ICursor cursor)
        {
            cursor.Specs.AddFieldRange(1, 2);
            cursor.Specs.AddEqualCondition(1, moduleId);

            // Joins the package through the module_package key on base field 1; its fields 3 and 5
            // become cursor columns 3 and 4, after the two base fields.
            CursorView packageView = cursor.Specs.BaseView.AddForeignKey("module_package", 1);
            packageView.Fields.Add(3);
            packageView.Fields.Add(5);
            // The package text file join adds one more field, which becomes cursor column 5;
            // ReturnModuleData depends on this exact order.
            packageView.AddForeignKey("package_textfile", 1).Fields.Add(2);

            cursor.Open();
        }

        /// <summary>
        /// Cursor columns are numbered in the order PrepareCursor added them: 1 ID, 2 blob, 3 and 4
        /// from the package view, 5 from the text file view. Column 1 is not read back; the
        /// caller's moduleId is used.
        /// </summary>
        private static ModuleRecord ReturnModuleData(long moduleId, ICursor cursor)
        {
            byte[] blob;
            long packageId;
            string moduleName;
            string packageName;

            // The stored text is compressed and is expanded only after all columns are read.
            cursor.Read(2, out blob);
            cursor.Read(3, out packageId);
            cursor.Read(4, out moduleName);
            cursor.Read(5, out packageName);

            return new ModuleRecord
            {
                Id = moduleId,
                TextCode = Compression.Decompress(blob),
                PackageId = packageId,
                PackageName = packageName,
                ModuleName = moduleName
            };
        }

        /// <summary>
        /// Reads only the module text code without the full metadata.
        /// </summary>
        /// <param name="db">Open database connection.</param>
        /// <param name="moduleId">Module identifier.</param>
        /// <returns>Module text code, or empty string when not found.</returns>
        public static string ReadCodeOnly(IConnection db, long moduleId)
        {
            long tableId = GetTableId(TablesEnum.Module);

            using (ICursor cursor = db.CreateCursor(tableId, 0, 0))
            {
                // Only one field is requested, so the code blob is cursor column 1 here, not
                // column 2 as in the full read.
                cursor.Specs.AddField(2);
                cursor.Specs.AddEqualCondition(1, moduleId);
                cursor.Open();

                // Stays empty when the ID matches no row, so a missing module and an empty module
                // look the same to the caller.
                string code = "";

                if (cursor.Next())
                {
                    byte[] blob;
                    cursor.Read(1, out blob);
                    code = Compression.Decompress(blob);
                }

                return code;
            }
        }
    }
}
