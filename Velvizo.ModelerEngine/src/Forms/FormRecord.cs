using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Transport;

using static Velvizo.ModelerEngine.Transport.SolutionDbBuilder;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Velvizo.ModelerEngine.Forms
{
    /// <summary>
    /// Source code and other information about a form.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class FormRecord
    {
        /// <summary>
        /// The body a new form starts with.
        /// </summary>
        public const string DefaultBodyOuterHtml = "<body></body>";

        /// <summary>
        /// Gets and sets the form ID.
        /// </summary>
        [DataMember]
        public long FormId { get; set; }

        /// <summary>
        /// Gets and sets the full outer HTML of the form script tag.
        /// </summary>
        [DataMember]
        public string BodyOuterHtml { get; set; }

        /// <summary>
        /// Gets and sets the JavaScript source code of the form.
        /// </summary>
        [DataMember]
        public string SourceCode { get; set; }

        /// <summary>
        /// Gets and sets whether this form is the main form for the application.
        /// </summary>
        [DataMember]
        public bool Main { get; set; }

        /// <summary>
        /// Gets and sets the form title.
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Gets and sets the favicon path.
        /// </summary>
        [DataMember]
        public string Favicon { get; set; }

        /// <summary>
        /// Gets and sets the object/executable name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets and sets the object description.
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Gets and sets the package ID.
        /// </summary>
        [DataMember]
        public long PackageId { get; set; }

        /// <summary>
        /// Gets and sets the package name.
        /// </summary>
        [DataMember]
        public string PackageName { get; set; }

        /// <summary>
        /// Loads information about a form by its ID in a solution.
        /// </summary>
        /// <param name="db">Database object.</param>
        /// <param name="formId">Form identifier.</param>
        /// <returns>Information about the requested form.</returns>
        public static FormRecord LoadFromSolution(IConnection db, long formId)
        {
            long tableId = GetTableId(TablesEnum.Form);

            using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
            {
                PrepareCursor(formId, cursor);
                // Throws when the form row is missing, with the ID as the message argument.
                CommonTools.CursorNextRequired(cursor, "Form definition not found. Form ID = {0}.", formId);

                return GetFormRecord(cursor);
            }
        }

        /// <summary>
        /// Attempts to load form record from the solution database.
        /// </summary>
        /// <param name="db">Open database connection.</param>
        /// <param name="formId">Form identifier.</param>
        /// <param name="record">Returned form record when found; null when not found.</param>
        /// <returns>True when the form exists.</returns>
        public static bool TryLoad(IConnection db, long formId, out FormRecord record)
        {
            long tableId = GetTableId(TablesEnum.Form);

            using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
            {
                PrepareCursor(formId, cursor);

                if (cursor.Next())
                {
                    record = GetFormRecord(cursor);
                    return true;
                }

                record = null;
                return false;
            }
        }

        private static void PrepareCursor(long formId, ICursor cursor)
        {
            // Base fields 1 to 6 become cursor columns 1 to 6. The package join adds columns 7, 8
            // and 9, and the text file join adds column 10; GetFormRecord reads them in this
            // order.
            cursor.Specs.AddFieldRange(1, 6);
            cursor.Specs.AddEqualCondition(1, formId);

            CursorView packageView = cursor.Specs.BaseView.AddForeignKey("form_package", 1);
            packageView.Fields.Add(3);
            packageView.Fields.Add(5);
            // Package fields 3, 5 and 8 are read as package ID, name and description, in that
            // order.
            packageView.Fields.Add(8);

            CursorView packageNameView = packageView.AddForeignKey("package_textfile", 1);
            packageNameView.Fields.Add(2);

            cursor.Open();
        }

        /// <summary>
        /// Reads only the source code blob (field 3 of the form table) for a given form ID.
        /// Lightweight alternative to LoadFromSolution when only the code is needed.
        /// Returns an empty string if the record is not found.
        /// </summary>
        /// <param name="db">Database object.</param>
        /// <param name="formId">Form identifier.</param>
        /// <returns>Source code text, or empty string if not found.</returns>
        internal static string ReadCodeOnly(IConnection db, long formId)
        {
            long tableId = GetTableId(TablesEnum.Form);

            using (ICursor cursor = db.CreateCursor(tableId, 0, 0))
            {
                // Base field 3 is the only field selected, so it is read back as cursor column 1.
                cursor.Specs.AddField(3);
                cursor.Specs.AddEqualCondition(1, formId);
                cursor.Open();

                // Returned as is when no row matches, so a missing form and a form with empty code
                // look the same.
                string code = "";
                if (cursor.Next())
                {
                    byte[] codeBlob;
                    cursor.Read(1, out codeBlob);
                    code = Compression.Decompress(codeBlob);
                }

                return code;
            }
        }

        private static FormRecord GetFormRecord(ICursor cursor)
        {
            // Read as int, but stored into the long FormId property.
            int formId;
            byte[] bodyBlob;
            byte[] codeBlob;
            bool main;
            string title;
            string favicon;
            long packageId;
            string name;
            string description;
            string packageName;

            cursor.Read(1, out formId);
            cursor.Read(2, out bodyBlob);
            cursor.Read(3, out codeBlob);
            cursor.Read(4, out main);
            cursor.Read(5, out title);
            cursor.Read(6, out favicon);
            cursor.Read(7, out packageId);
            cursor.Read(8, out name);
            cursor.Read(9, out description);
            cursor.Read(10, out packageName);

            // Body and script are stored compressed and are expanded here. Package data comes from
            // the joins and is never written back by GetTableAndValues.
            return new FormRecord {FormId         = formId,
                                   BodyOuterHtml  = Compression.Decompress(bodyBlob),
                                   SourceCode     = Compression.Decompress(codeBlob),
                                   PackageId      = packageId,
                                   Name           = name,
                                   Description    = description,
                                   Main           = main,
                                   Title          = title,
                                   Favicon        = favicon,
                                   PackageName    = packageName};
        }

        /// <summary>
        /// Saves the form record to the specified solution by updating the existing record.
        /// </summary>
        /// <param name="tx">Transaction object (required; FORM is a write table).</param>
        public void SaveUpdateRecord(ITransaction tx)
        {
            long tableId;
            Dictionary<int, Cell> values;

            GetTableAndValues(out tableId, out values);
            tx.GetTable(tableId).Editor.Update(values);
        }

        /// <summary>
        /// Saves the form record to the specified solution by inserting a new record.
        /// </summary>
        /// <param name="tx">Transaction object (required; FORM is a write table).</param>
        public void SaveNewRecord(ITransaction tx)
        {
            long tableId;
            Dictionary<int, Cell> values;

            GetTableAndValues(out tableId, out values);

            long formId;

            // The generated ID is discarded, and FormId is not updated with it; this instance
            // keeps the FormId it already had.
            tx.GetTable(tableId).Editor.Insert(values, out formId);
        }

        /// <summary>
        /// Writes only form table fields 1 to 6. Name, description and package data belong to other
        /// tables, so changes to those properties are not saved here.
        /// </summary>
        private void GetTableAndValues(out long tableId, out Dictionary<int, Cell> values)
        {
            tableId = GetTableId(TablesEnum.Form);
            // Text is compressed on write, the reverse of Compression.Decompress in GetFormRecord,
            // so field 2 and field 3 always hold compressed data.
            values = new Dictionary<int, Cell>
                        {{1, FormId},
                         {2, Compression.Compress(BodyOuterHtml)},
                         {3, Compression.Compress(SourceCode)},
                         {4, Main},
                         {5, Title},
                         {6, Favicon}};
        }
    }
}
