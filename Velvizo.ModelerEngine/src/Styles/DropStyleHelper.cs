using System;
using System.Collections.Generic;
using Velvizo.Database;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Styles
{
	/// <summary>
	/// Drop Form Style calc implementation
	/// </summary>
	internal sealed class DropStyleHelper : IDropHelper
    {
        readonly long _styleId;

		/// <summary>
		/// Creates an instance of this type.
		/// </summary>
		/// <param name="styleId">Style ID.</param>
		public DropStyleHelper( long styleId )
        {
            _styleId = styleId;
		}

        /// <summary>
        /// Always false for styles.
        /// </summary>
        public bool CodeOnlyConsumers => false;
		/// <summary>
		/// Validates the request.
		/// </summary>
		/// <param name="db">Db.</param>
		/// <param name="errorMessage">Error message.</param>
		public bool ValidateRequest(IConnection db, out string errorMessage)
		{
			// The drop is refused while any form still references this style. The message lists
			// every "system - form" pair found.
			List<string> formNames = FormsUsingStyle(db);
			if (formNames.Count > 0)
			{
			    errorMessage = DropObject.ObjectListToString(formNames, "Form");
			    return false;
			}
			// On success the message is an empty string, not null.
			errorMessage = "";
		    return true;
		}

        /// <summary>
        /// Returns list of form names that use this style, if any
        /// The combo is systemName - formName
        /// </summary>
        private List<string> FormsUsingStyle(IConnection db)
        {
            var list = new List<string>();
            var formStyleTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.FormStyle);
            string systemName = null, formName = null;
            using (ICursor formStyleCursor = db.CreateCursor(formStyleTableId, 1, 0))
            {
                SetCursorSpecs(formStyleCursor);
                formStyleCursor.Open();
                while (formStyleCursor.Next())
                {
                    // Field indexes 4 and 5 point to the joined system and form columns set up in
                    // SetCursorSpecs. If the view's field order changes, these reads must change
                    // with it.
                    formStyleCursor.Read(4, out systemName);
                    formStyleCursor.Read(5, out formName);
                    // One entry is added per FormStyle row, so a form that appears in several rows
                    // is listed more than once.
                    list.Add(systemName + " - " + formName);
                }
            }
            return list;
        }
		/// <summary>
		/// Sets the cursor specs, based on the style to be dropped.
		/// </summary>
		/// <param name="cursor">Cursor.</param>
		private void SetCursorSpecs(ICursor cursor)
		{ 
			cursor.Specs.AddFieldRange( 1, 3);
			// Only FormStyle rows whose field 3 equals this style are read.
			cursor.Specs.AddEqualCondition(3, (long?)_styleId);
			CursorView systemView = cursor.Specs.BaseView.AddForeignKey("Form", 1).AddForeignKey("System", 1);
			systemView.Fields.Add(5);
		    systemView.AddForeignKey("Dependency", 1).AddField(2);
		}
		/// <summary>
		/// Deletes all records of this style from the tables that may store it.
		/// </summary>
		/// <param name="tx">Tx.</param>
		public void ExecuteValidated(ITransaction tx)
		{   // process all tables that the styleId may be stored in
            // Every record of the style is deleted from each table in turn. All deletions share
            // the transaction passed in, so whether they commit together depends on that
            // transaction.
            List<SolutionDbBuilder.TablesEnum> tableIds = new List<SolutionDbBuilder.TablesEnum>();
            tableIds.Add(SolutionDbBuilder.TablesEnum.Style);
            tableIds.Add(SolutionDbBuilder.TablesEnum.Dependency);
            tableIds.Add(SolutionDbBuilder.TablesEnum.Compiled);
            tableIds.Add(SolutionDbBuilder.TablesEnum.Object);
            foreach (SolutionDbBuilder.TablesEnum tableId in tableIds)
                DropObject.DeleteObjectRecords(tx, tableId, _styleId);
        }
  	}
 }
