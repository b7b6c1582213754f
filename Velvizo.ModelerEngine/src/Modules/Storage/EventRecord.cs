using Velvizo.Database.Interfaces;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Transport;

using static Velvizo.ModelerEngine.Transport.SolutionDbBuilder;

using System;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Modules.Storage
{
    /// <summary>
    /// Internal class for managing event records in the Velvizo.ModelerEngine database.
    /// </summary>
    internal sealed class EventRecord
    {
        private EventRecord() { }

        /// <summary>
        /// Gets or sets the event type of this record.
        /// </summary>
        public EventType EventType { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of the last detected change.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the custom data string.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Gets a value indicating whether this record was found during load.
        /// True when the event entry was read from the EVENT table by Load.
        /// </summary>
        public bool RecordFound { get; private set; }

        /// <summary>
        /// Saves the event record to the event log.
        /// </summary>
        /// <param name="tx">Transaction object (required; EVENT is a write table).</param>
        public void Save(ITransaction tx)
        {
            Dictionary<int, Cell> values;
            long tableId;

            PrepareSave(out values, out tableId);

            // Update on an existing row, insert otherwise; after a successful insert, a second
            // Save on the same instance updates instead of inserting again.
            if (RecordFound)
            {
                tx.GetTable(tableId).Editor.Update(values);
            }
            else
            {
                long recordId;

                tx.GetTable(tableId).Editor.Insert(values, out recordId);
                RecordFound = true;
            }
        }

        private void PrepareSave(out Dictionary<int, Cell> values, out long tableId)
        {
            // Field 1 stores the enum as its integer value, and Load filters on the same integer,
            // so renumbering EventType breaks matching with stored rows.
            values = new Dictionary<int, Cell>
                        {{1, (int)EventType},
                         {2, TimeStamp},
                         {3, Data}};

            tableId = GetTableId(TablesEnum.Event);
        }

        /// <summary>
        /// Loads an event record with the specified type.
        /// </summary>
        /// <param name="db">Database object.</param>
        /// <param name="type">Type of event record.</param>
        /// <returns>Loaded event record, empty if not found.</returns>
        public static EventRecord Load(IConnection db, EventType type)
        {
            long tableId = GetTableId(TablesEnum.Event);

            using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
            {
                // With no stored row, the timestamp is 1900-01-01, which is earlier than any real
                // change timestamp, and Data stays null.
                EventRecord record = new EventRecord()
                                     {
                                         EventType = type,
                                         TimeStamp = new DateTime(1900, 1, 1),
                                         RecordFound = false
                                     }; // Empty record for events without previous records.

                DateTime timestamp;

                // Reads fields 2 and 3 as cursor columns 1 and 2; the type column is only filtered
                // on, not read.
                cursor.Specs.AddFieldRange(2, 3);
                cursor.Specs.AddEqualCondition(1, (int)type);
                cursor.Open();

                if (cursor.Next())
                {
                    cursor.Read(1, out timestamp);

                    string data = null;
                    // Data may be stored as null and is read only when present, so Data can be
                    // null even when RecordFound is true.
                    if (!cursor.IsNull(2))
                    {
                        cursor.Read(2, out data);
                    }

                    record.EventType = type;
                    record.TimeStamp = timestamp;
                    record.Data = data;
                    record.RecordFound = true;
                }

                return record;
            }
        }
    }
}
