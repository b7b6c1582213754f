/*
 * Drops an image library by deleting the records tied to its id from five tables, one table at a
 * time, inside the transaction the caller supplies. The validation step accepts every request.
 */
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Transport;
using static Velvizo.ModelerEngine.Transport.SolutionDbBuilder;

namespace Velvizo.ModelerEngine.Images
{
    /// <summary>
    /// Encapsulates the validation and record deletion required to drop an ImageLib object and its ImageItem records.
    /// </summary>
    internal sealed class DropImageLibHelper : IDropHelper
    {
        /// <summary>
        /// Library id, passed unchanged as the key to the deletion for every table.
        /// </summary>
        private readonly long _libId;

        public DropImageLibHelper(long libId)
        {
            _libId = libId;
        }

        public bool CodeOnlyConsumers => false;

        /// <summary>
        /// Every request is accepted: the message is set to empty and true is returned without
        /// reading db.
        /// </summary>
        public bool ValidateRequest(IConnection db, out string errorMessage)
        {
            errorMessage = "";
            return true;
        }

        public void ExecuteValidated(ITransaction tx)
        {
            // Delete dependent records in the correct order.
            List<TablesEnum> tables = new List<TablesEnum>();
            tables.Add(TablesEnum.Dependency);
            tables.Add(TablesEnum.Compiled);
            tables.Add(TablesEnum.ImageItem);
            tables.Add(TablesEnum.ImageLib);
            tables.Add(TablesEnum.Object);

            // Each table gets its own call with the same id, in list order.
            foreach (TablesEnum table in tables)
            {
                DropObject.DeleteObjectRecords(tx, table, _libId);
            }
        }
    }
}
