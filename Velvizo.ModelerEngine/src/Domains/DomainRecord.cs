/*
 * Loads one domain row from the solution database by object id and returns that id paired with the
 * field definition id stored in the row. The static GetFromSolution is the only code that reads
 * data; the two properties make up the whole serialized payload.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Velvizo.Database.Interfaces;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Domains
{
    [Serializable]
    [DataContract]
    public sealed class DomainRecord
    {
        [DataMember]
        public long ObjectId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [DataMember]
        public int FieldDefId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DomainRecord GetFromSolution(IConnection db, long objectId)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Domain);
            int fieldDefId = 0;
            // The using block disposes the cursor on every exit, including the return from inside
            // it.
            using (var cur = db.CreateCursor(tableId, 0, 1))
            {
                cur.Specs.AddFieldRange(1, 2);
                cur.Specs.AddEqualCondition(1, (Cell)(long?)objectId);
                cur.Open();
                // Moves to the first matching row; the not-found message and the object id are
                // passed along for the case where no domain row matches.
                Common.CommonTools.CursorNextRequired(cur, Resources.Strings.Msg_CouldNotFindDomain, objectId);
                cur.Read(2, out fieldDefId);
                return new DomainRecord() { ObjectId = objectId, FieldDefId = fieldDefId };
            }
        }
    }
}
