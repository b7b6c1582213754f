/*
 * Builds statement text by appending fixed fragments and argument values to one StringBuilder that
 * the caller passes in and owns. The fixed fragments come from ProtectedStrings by number. Each
 * public method appends one or a few statements and returns nothing, so the caller reads the
 * accumulated text from its own builder, and output from consecutive calls follows call order.
 * Numbers pass through the ConvertToSql overloads, which all end in one long-formatting call,
 * while names pass through EscapeText. Removal methods write several statements in a fixed order.
 * The private Where helpers append a filter with no terminator, so their callers must close the
 * statement.
 */
using System;
using System.Text;
using Velvizo.Extensibility.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility;
using Npgsql;

namespace Velvizo.Adapters.PostgreSql
{
    /// <summary>
    /// Holds no state besides the builder and never resets or reads it, so text from earlier calls
    /// always stays in front of text from later ones.
    /// </summary>
    internal sealed class TableMap
    {
        /// <summary>
        /// Every append goes here. It is set once by the constructor and never replaced.
        /// StringBuilder isn't thread-safe, so calls on one instance, or on instances sharing one
        /// builder, must not run concurrently.
        /// </summary>
        private readonly StringBuilder _builder;
        /// <summary>
        /// Calls ModuleInitializer.Initialize on every construction, before the builder is stored.
        /// The builder isn't checked, so a null one only fails with a NullReferenceException at the
        /// first append.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TableMap(StringBuilder builder)
        {
            ModuleInitializer.Initialize();
            this._builder = builder; }
        /// <summary>
        /// Writes ten fixed fragments and no values, so its output is the same on every call. It
        /// uses Append only, so unless a fragment ends a line itself, the next call's text
        /// continues on the same line.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CreateMaps()
        {
            this._builder.Append(ProtectedStrings.Get(4138));
            this._builder.Append(ProtectedStrings.Get(4574));
            this._builder.Append(ProtectedStrings.Get(5244));
            this._builder.Append(ProtectedStrings.Get(6278));
            this._builder.Append(ProtectedStrings.Get(7068));
            this._builder.Append(ProtectedStrings.Get(7804));
            this._builder.Append(ProtectedStrings.Get(8522));
            this._builder.Append(ProtectedStrings.Get(9566));
            this._builder.Append(ProtectedStrings.Get(10586));
            this._builder.Append(ProtectedStrings.Get(11408));
        }
        /// <summary>
        /// Every numeric value reaches the text through this call, with key 848 supplying the
        /// format string. Int arguments such as field, index and position ids widen to long and
        /// land here too. long.ToString with a format string applies the current culture's number
        /// formatting.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string ConvertToSql(long value)
        {
            return value.ToString(ProtectedStrings.Get(848)); }
        /// <summary>
        /// Writes a data type as the enum's underlying number, not its member name. Casting to long
        /// routes it through the same format as ids, so a member whose value is 3 is written
        /// exactly as the id 3 would be.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string ConvertToSql(DBDataTypes value)
        {
            return this.ConvertToSql((long) value); }
        /// <summary>
        /// Picks one of two fixed fragments for true and false. The unique flag of AddIndex and the
        /// desc flags of AddIndexPos and AddPrimaryKeyPosition are written through this.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string ConvertToSql(bool value)
        {
            return value
                ? ProtectedStrings.Get(16584)
                : ProtectedStrings.Get(286);
        }
        /// <summary>
        /// Doubles every single quote so a name stays inside a single-quoted literal: O'Brien
        /// becomes O''Brien, and a name made of two quotes becomes four. Null comes back as null,
        /// and StringBuilder.Append adds nothing for a null string, so the fragments on either side
        /// then touch. Only names go through this, never the fragments given to DeleteFromTable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string EscapeText(string value)
        {
            return value == null ? null : value.Replace("'", "''"); }
        /// <summary>
        /// Writes one statement over two lines. The first line holds opening 16596, shared by all
        /// Add methods, then 16624 and a fragment that ends the line. The second holds the id, the
        /// escaped name and a closing fragment that also ends the line. The id is written as given,
        /// and no check that it is unused happens here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddPackage(long packageId, string packageName)
        {
            _builder.Append(ProtectedStrings.Get(16596));
            _builder.Append(ProtectedStrings.Get(16624));
            _builder.AppendLine(ProtectedStrings.Get(16650));
            _builder.Append(ProtectedStrings.Get(3002));
            _builder.Append(ConvertToSql(packageId));
            _builder.Append(ProtectedStrings.Get(16704));
            _builder.Append(EscapeText(packageName));
            _builder.AppendLine(ProtectedStrings.Get(16714)); }
        /// <summary>
        /// Uses opening 16724, shared by the Rename, Move and Update methods, and writes the
        /// escaped new name before the id, the reverse of AddPackage's order. Its id filter is
        /// built inline after 16786 instead of through WhereTable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RenamePackageRecord(long packageId, string newName)
        {
            _builder.Append(ProtectedStrings.Get(16724));
            _builder.Append(ProtectedStrings.Get(16624));
            _builder.Append(ProtectedStrings.Get(16742));
            _builder.Append(EscapeText(newName));
            _builder.Append(ProtectedStrings.Get(16786));
            _builder.Append(ConvertToSql(packageId));
            _builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// Writes one statement filtered by package id only. It emits nothing for the rows AddTable
        /// or MoveTable wrote with this package id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemovePackage(long packageId)
        {
            _builder.Append(ProtectedStrings.Get(16830));
            _builder.Append(ProtectedStrings.Get(16624));
            _builder.Append(ProtectedStrings.Get(16858));
            _builder.Append(ConvertToSql(packageId));
            _builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// Same two-line layout as AddPackage, with 16900 in place of 16624 and the package id
        /// between table id and name, separated by 202. Example: AddTable(7, "Order's", 2) writes
        /// 7, then 2, then Order''s, with the fixed fragments around them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddTable(long tableId, string tableName, long packageId)
        {
            _builder.Append(ProtectedStrings.Get(16596));
            _builder.Append(ProtectedStrings.Get(16900));
            _builder.AppendLine(ProtectedStrings.Get(16922));
            _builder.Append(ProtectedStrings.Get(3002));
            _builder.Append(ConvertToSql(tableId));
            _builder.Append(ProtectedStrings.Get(202));
            _builder.Append(ConvertToSql(packageId));
            _builder.Append(ProtectedStrings.Get(16704));
            _builder.Append(EscapeText(tableName));
            _builder.AppendLine(ProtectedStrings.Get(16714)); }
        /// <summary>
        /// Writes the escaped name and 17030, then lets WhereTable add the table-id filter.
        /// Fragment 90 is appended here because WhereTable leaves the statement open.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RenameTable(long tableId, string newName)
        {
            _builder.Append(ProtectedStrings.Get(16724));
            _builder.Append(ProtectedStrings.Get(16900));
            _builder.Append(ProtectedStrings.Get(16990));
            _builder.Append(EscapeText(newName));
            _builder.Append(ProtectedStrings.Get(17030));
            this.WhereTable(tableId);
            _builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// Rewrites only the package id, the value AddTable wrote between table id and name. The
        /// filter and terminator come from WhereTable and fragment 90, as in RenameTable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void MoveTable(long tableId, long newPackageId)
        {
            _builder.Append(ProtectedStrings.Get(16724));
            _builder.Append(ProtectedStrings.Get(16900));
            _builder.Append(ProtectedStrings.Get(17038));
            _builder.Append(ConvertToSql(newPackageId));
            this.WhereTable(tableId);
            _builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// Writes seven statements through DeleteFromTable, all keyed by the same table id and
        /// always in this order. The target AddIndexPos writes to (17076) comes before the one
        /// AddIndex writes to (17122), and 17144 before 17208, matching RemoveIndex and
        /// RemoveForeignKey. The table record under 16900 goes last. The two foreign-key targets
        /// filter through column fragment 17182, the other five through 17104.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveTable(long tableId)
        {
            this.DeleteFromTable(ProtectedStrings.Get(17076), ProtectedStrings.Get(17104), tableId);
            this.DeleteFromTable(ProtectedStrings.Get(17122), ProtectedStrings.Get(17104), tableId);
            this.DeleteFromTable(ProtectedStrings.Get(17144), ProtectedStrings.Get(17182), tableId);
            this.DeleteFromTable(ProtectedStrings.Get(17208), ProtectedStrings.Get(17182), tableId);
            this.DeleteFromTable(ProtectedStrings.Get(17240), ProtectedStrings.Get(17104), tableId);
            this.DeleteFromTable(ProtectedStrings.Get(17272), ProtectedStrings.Get(17104), tableId);
            this.DeleteFromTable(ProtectedStrings.Get(16900), ProtectedStrings.Get(17104), tableId); }
        /// <summary>
        /// Both fragments are appended raw, without EscapeText, so callers must pass fixed
        /// fragments and never names. Each call produces opening 16830, target, 17294, column,
        /// 3056, id and terminator 90, ending its own line.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DeleteFromTable(string devTableName, string fieldName, long tableId)
        {
            _builder.Append(ProtectedStrings.Get(16830));
            _builder.Append(devTableName);
            _builder.Append(ProtectedStrings.Get(17294));
            _builder.Append(fieldName);
            _builder.Append(ProtectedStrings.Get(3056));
            _builder.Append(ConvertToSql(tableId));
            _builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// Appends 17312 and the formatted id but no terminator; RenameTable, MoveTable and
        /// ReadFieldMap each append fragment 90 afterwards. RemoveIndex, ClearPrimaryKey,
        /// ReadPrimaryKey and the index reads write the same 17312-plus-id pair inline instead.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WhereTable(long tableId)
        {
            _builder.Append(ProtectedStrings.Get(17312));
            _builder.Append(ConvertToSql(tableId)); }
        /// <summary>
        /// Writes nine values in an order the fixed fragments depend on: table id, field id,
        /// escaped name, data type as a number, MaxLength, Decimals, AllowNulls, AutoNumber and
        /// AutonumberStart. They are separated by 202, except that 16704 and 17566 surround the
        /// name. The field must not be null, since its properties are read without a check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddField(long tableId, IFieldSpecs field)
        {
            _builder.Append(ProtectedStrings.Get(16596));
            _builder.Append(ProtectedStrings.Get(17272));
            _builder.AppendLine(ProtectedStrings.Get(17350));
            _builder.Append(ProtectedStrings.Get(17542));
            _builder.Append(ConvertToSql(tableId));
            _builder.Append(ProtectedStrings.Get(202));
            _builder.Append(ConvertToSql(field.Id));
            _builder.Append(ProtectedStrings.Get(16704));
            _builder.Append(EscapeText(field.Name));
            _builder.Append(ProtectedStrings.Get(17566));
            _builder.Append(ConvertToSql(field.DataType));
            _builder.Append(ProtectedStrings.Get(202));
            _builder.Append(ConvertToSql(field.MaxLength));
            _builder.Append(ProtectedStrings.Get(202));
            _builder.Append(ConvertToSql(field.Decimals));
            _builder.Append(ProtectedStrings.Get(202));
            _builder.Append(ConvertToSql(field.AllowNulls));
            _builder.Append(ProtectedStrings.Get(202));
            _builder.Append(ConvertToSql(field.AutoNumber));
            _builder.Append(ProtectedStrings.Get(202));
            _builder.Append(ConvertToSql(field.AutonumberStart));
            _builder.AppendLine(ProtectedStrings.Get(176)); }
        /// <summary>
        /// Rewrites every attribute AddField writes except the two ids, each after its own
        /// fragment, so a change to AddField's value list must be mirrored here. The ids appear
        /// only in WhereFieldMap's filter, which starts on a fresh line after the bare AppendLine.
        /// Fragment 90 then closes the statement.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateField(long tableId, IFieldSpecs field)
        {
            _builder.Append(ProtectedStrings.Get(16724));
            _builder.AppendLine(ProtectedStrings.Get(17272));
            _builder.Append(ProtectedStrings.Get(17576));
            _builder.Append(EscapeText(field.Name));
            _builder.Append(ProtectedStrings.Get(17614));
            _builder.Append(ConvertToSql(field.DataType));
            _builder.Append(ProtectedStrings.Get(17648));
            _builder.Append(ConvertToSql(field.MaxLength));
            _builder.Append(ProtectedStrings.Get(17674));
            _builder.Append(ConvertToSql(field.Decimals));
            _builder.Append(ProtectedStrings.Get(17704));
            _builder.Append(ConvertToSql(field.AllowNulls));
            _builder.Append(ProtectedStrings.Get(17738));
            _builder.Append(ConvertToSql(field.AutoNumber));
            _builder.Append(ProtectedStrings.Get(17772));
            _builder.Append(ConvertToSql(field.AutonumberStart));
            _builder.AppendLine();
            this.WhereFieldMap(tableId, field.Id);
            _builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// Same shape as RenameTable, ending with 17030, but uses the two-part filter from
        /// WhereFieldMap. fieldId is the id AddField wrote from field.Id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RenameField(long tableId, int fieldId, string newFieldName)
        {
            _builder.Append(ProtectedStrings.Get(16724));
            _builder.Append(ProtectedStrings.Get(17272));
            _builder.Append(ProtectedStrings.Get(17804));
            _builder.Append(EscapeText(newFieldName));
            _builder.Append(ProtectedStrings.Get(17030));
            this.WhereFieldMap(tableId, fieldId);
            _builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// Filters on table id, then on field id after 17880. The table id is formatted inline with
        /// key 848, which yields the same text as ConvertToSql(long). No terminator is appended.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WhereFieldMap(long tableId, int fieldId)
        {
            this._builder.Append(ProtectedStrings.Get(17844));
            this._builder.Append(tableId.ToString(ProtectedStrings.Get(848)));
            this._builder.Append(ProtectedStrings.Get(17880));
            this._builder.Append(this.ConvertToSql(fieldId)); }
        /// <summary>
        /// Writes one statement against 17272 with the two-part filter. Unlike RemoveTable, it
        /// writes nothing for index, primary-key or foreign-key rows that carry this field id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveField(long tableId, int fieldId)
        {
            this._builder.Append(ProtectedStrings.Get(16830));
            this._builder.Append(ProtectedStrings.Get(17272));
            this._builder.Append(ProtectedStrings.Get(2080));
            this.WhereFieldMap(tableId, fieldId);
            this._builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// No filter and no values, so its text is identical on every call; ReadTableMap below
        /// follows the same pattern with 16900.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReadPackageMap()
        {
            this._builder.Append(ProtectedStrings.Get(17914));
            this._builder.Append(ProtectedStrings.Get(16624));
            this._builder.AppendLine(ProtectedStrings.Get(90)); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReadTableMap()
        {
            this._builder.Append(ProtectedStrings.Get(17988));
            this._builder.Append(ProtectedStrings.Get(16900));
            this._builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// Filters through WhereTable, so it covers only the rows AddField wrote with this table
        /// id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReadFieldMap(long tableId)
        {
            this._builder.Append(ProtectedStrings.Get(18076));
            this._builder.Append(ProtectedStrings.Get(17272));
            this.WhereTable(tableId);
            this._builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// Writes table id and index id separated by 202, the escaped name between 16704 and 17566,
        /// then the unique flag and closing 176. Index ids are only ever used together with a table
        /// id, since RenameIndex and RemoveIndex filter on both.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddIndex(long tableId, int indexId, string indexName, bool unique)
        {
            this._builder.Append(ProtectedStrings.Get(16596));
            this._builder.Append(ProtectedStrings.Get(17122));
            this._builder.AppendLine(ProtectedStrings.Get(18270));
            this._builder.Append(ProtectedStrings.Get(3002));
            this._builder.Append(ConvertToSql(tableId));
            this._builder.Append(ProtectedStrings.Get(202));
            this._builder.Append(ConvertToSql(indexId));
            this._builder.Append(ProtectedStrings.Get(16704));
            this._builder.Append(EscapeText(indexName));
            this._builder.Append(ProtectedStrings.Get(17566));
            this._builder.Append(ConvertToSql(unique));
            this._builder.AppendLine(ProtectedStrings.Get(176)); }
        /// <summary>
        /// Filters with 18394 on table id and 18434 on index id, the same index-id fragment
        /// RemoveIndex uses.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RenameIndex(long tableId, int indexId, string newName)
        {
            this._builder.Append(ProtectedStrings.Get(16724));
            this._builder.Append(ProtectedStrings.Get(17122));
            this._builder.Append(ProtectedStrings.Get(18354));
            this._builder.Append(EscapeText(newName));
            this._builder.Append(ProtectedStrings.Get(18394));
            this._builder.Append(ConvertToSql(tableId));
            this._builder.Append(ProtectedStrings.Get(18434));
            this._builder.Append(ConvertToSql(indexId));
            this._builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// Writes two statements with identical filters: first against 17076, the target
        /// AddIndexPos writes to, then against 17122, the target AddIndex writes to. This matches
        /// the order in RemoveTable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveIndex(long tableId, int indexId)
        {
            this._builder.Append(ProtectedStrings.Get(16830));
            this._builder.Append(ProtectedStrings.Get(17076));
            this._builder.Append(ProtectedStrings.Get(17312));
            this._builder.Append(ConvertToSql(tableId));
            this._builder.Append(ProtectedStrings.Get(18434));
            this._builder.Append(ConvertToSql(indexId));
            this._builder.AppendLine(ProtectedStrings.Get(90));
            this._builder.Append(ProtectedStrings.Get(16830));
            this._builder.Append(ProtectedStrings.Get(17122));
            this._builder.Append(ProtectedStrings.Get(17312));
            this._builder.Append(ConvertToSql(tableId));
            this._builder.Append(ProtectedStrings.Get(18434));
            this._builder.Append(ConvertToSql(indexId));
            this._builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// Writes one position of an index: table id, index id, position, field id and the desc
        /// flag, separated by 202. Positions are written as given, and this code neither numbers
        /// them nor checks for gaps or duplicates.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddIndexPos(long tableId, int indexId, int pos, int fieldId, bool desc)
        {
            this._builder.Append(ProtectedStrings.Get(16596));
            this._builder.Append(ProtectedStrings.Get(17076));
            this._builder.Append(ProtectedStrings.Get(18468));
            this._builder.Append(ConvertToSql(tableId));
            this._builder.Append(ProtectedStrings.Get(202));
            this._builder.Append(ConvertToSql(indexId));
            this._builder.Append(ProtectedStrings.Get(202));
            this._builder.Append(ConvertToSql(pos));
            this._builder.Append(ProtectedStrings.Get(202));
            this._builder.Append(ConvertToSql(fieldId));
            this._builder.Append(ProtectedStrings.Get(202));
            this._builder.Append(ConvertToSql(desc));
            this._builder.AppendLine(ProtectedStrings.Get(176)); }
        /// <summary>
        /// Its filter holds only the table id, so it covers every row AddPrimaryKeyPosition wrote
        /// for that table. AddPrimaryKeyPosition only adds a row, so this is the method here that
        /// drops earlier positions before a new set is written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClearPrimaryKey(long tableId)
        {
            this._builder.Append(ProtectedStrings.Get(16830));
            this._builder.Append(ProtectedStrings.Get(17240));
            this._builder.Append(ProtectedStrings.Get(17312));
            this._builder.Append(ConvertToSql(tableId));
            this._builder.AppendLine(ProtectedStrings.Get(90)); }
        /// <summary>
        /// No key id is written, so rows are told apart only by table id and position. Compare
        /// AddIndexPos, which also carries an index id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddPrimaryKeyPosition(long tableId, int position, int fieldId, bool desc)
        {
            this._builder.Append(ProtectedStrings.Get(16596));
            this._builder.Append(ProtectedStrings.Get(17240));
            this._builder.Append(ProtectedStrings.Get(18590));
            this._builder.Append(ConvertToSql(tableId));
            this._builder.Append(ProtectedStrings.Get(202));
            this._builder.Append(ConvertToSql(position));
            this._builder.Append(ProtectedStrings.Get(202));
            this._builder.Append(ConvertToSql(fieldId));
            this._builder.Append(ProtectedStrings.Get(202));
            this._builder.Append(ConvertToSql(desc));
            this._builder.AppendLine(ProtectedStrings.Get(176)); }
        /// <summary>
        /// Writes the source table, key id, escaped name and target table id, in that order.
        /// tableIdTo appears only here, and every filter in this class on foreign keys uses the
        /// source table instead.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddForeignKey(long tableIdFrom, int fkId, string fkName, long tableIdTo)
        {
            this._builder.Append(ProtectedStrings.Get(16596));
            this._builder.Append(ProtectedStrings.Get(17208));
            this._builder.Append(ProtectedStrings.Get(18694));
            this._builder.Append(this.ConvertToSql(tableIdFrom));
            this._builder.Append(ProtectedStrings.Get(202));
            this._builder.Append(this.ConvertToSql(fkId));
            this._builder.Append(ProtectedStrings.Get(16704));
            this._builder.Append(EscapeText(fkName));
            this._builder.Append(ProtectedStrings.Get(17566));
            this._builder.Append(this.ConvertToSql(tableIdTo));
            this._builder.AppendLine(ProtectedStrings.Get(176)); }
        /// <summary>
        /// Writes two statements with the same filter, 18826 on the source table and 18872 on the
        /// key id. Rows under 17144 go first, then the key under 17208, the same order as in
        /// RemoveTable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveForeignKey(long tableIdFrom, int fkId)
        {
            this._builder.Append(ProtectedStrings.Get(16830));
            this._builder.Append(ProtectedStrings.Get(17144));
            this._builder.Append(ProtectedStrings.Get(18826));
            this._builder.Append(this.ConvertToSql(tableIdFrom));
            this._builder.Append(ProtectedStrings.Get(18872));
            this._builder.Append(this.ConvertToSql(fkId));
            this._builder.AppendLine(ProtectedStrings.Get(90));
            this._builder.Append(ProtectedStrings.Get(16830));
            this._builder.Append(ProtectedStrings.Get(17208));
            this._builder.Append(ProtectedStrings.Get(18826));
            this._builder.Append(this.ConvertToSql(tableIdFrom));
            this._builder.Append(ProtectedStrings.Get(18872));
            this._builder.Append(this.ConvertToSql(fkId));
            this._builder.AppendLine(ProtectedStrings.Get(90));
        }
        /// <summary>
        /// Writes source table, key id, position and field id. Unlike AddIndexPos and
        /// AddPrimaryKeyPosition, it has no desc flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddForeignKeyPosition(long tableIdFrom, int fkId, int position, int fieldId)
        {
            this._builder.Append(ProtectedStrings.Get(16596));
            this._builder.Append(ProtectedStrings.Get(17144));
            this._builder.Append(ProtectedStrings.Get(18916));
            this._builder.Append(this.ConvertToSql(tableIdFrom));
            this._builder.Append(ProtectedStrings.Get(202));
            this._builder.Append(this.ConvertToSql(fkId));
            this._builder.Append(ProtectedStrings.Get(202));
            this._builder.Append(this.ConvertToSql(position));
            this._builder.Append(ProtectedStrings.Get(202));
            this._builder.Append(this.ConvertToSql(fieldId));
            this._builder.AppendLine(ProtectedStrings.Get(176)); }
        /// <summary>
        /// Filters on table id inline and closes with 19120 rather than the plain terminator 90.
        /// ReadIndexes and ReadIndexPositions share another closing fragment, 19248.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReadPrimaryKey(long tableId)
        {
            this._builder.Append(ProtectedStrings.Get(19032));
            this._builder.Append(ProtectedStrings.Get(17240));
            this._builder.Append(ProtectedStrings.Get(17312));
            this._builder.Append(this.ConvertToSql(tableId));
            this._builder.AppendLine(ProtectedStrings.Get(19120)); }
        /// <summary>
        /// Filtered by table id only, so it covers every row AddIndex wrote for that table.
        /// ReadIndexPositions uses the same filter over 17076.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReadIndexes(long tableId)
        {
            this._builder.Append(ProtectedStrings.Get(19162));
            this._builder.Append(ProtectedStrings.Get(17122));
            this._builder.Append(ProtectedStrings.Get(17312));
            this._builder.Append(this.ConvertToSql(tableId));
            this._builder.AppendLine(ProtectedStrings.Get(19248)); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReadIndexPositions(long tableId)
        {
            this._builder.Append(ProtectedStrings.Get(19288));
            this._builder.Append(ProtectedStrings.Get(17076));
            this._builder.Append(ProtectedStrings.Get(17312));
            this._builder.Append(this.ConvertToSql(tableId));
            this._builder.AppendLine(ProtectedStrings.Get(19248)); }
        /// <summary>
        /// Filters with 18826, as RemoveForeignKey does for its tableIdFrom argument, and closes
        /// with 19502.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReadForeignKeys(long tableId)
        {
            this._builder.Append(ProtectedStrings.Get(19394));
            this._builder.Append(ProtectedStrings.Get(17208));
            this._builder.Append(ProtectedStrings.Get(18826));
            this._builder.Append(this.ConvertToSql(tableId));
            this._builder.AppendLine(ProtectedStrings.Get(19502)); }
        /// <summary>
        /// Same source-table filter over 17144, the target AddForeignKeyPosition writes to, with
        /// its own closing fragment 19644.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReadForeignKeyPositions(long tableId)
        {
            this._builder.Append(ProtectedStrings.Get(19552));
            this._builder.Append(ProtectedStrings.Get(17144));
            this._builder.Append(ProtectedStrings.Get(18826));
            this._builder.Append(this.ConvertToSql(tableId));
            this._builder.AppendLine(ProtectedStrings.Get(19644));
        }
        /// <summary>
        /// As in the other Rename methods, the escaped name is written before the ids. Only the
        /// name changes; the target table id AddForeignKey wrote is left out of this statement.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RenameForeignKey(long tableIdFrom, int fkId, string newName)
        {
            this._builder.Append(ProtectedStrings.Get(16724));
            this._builder.Append(ProtectedStrings.Get(17208));
            // Filters on source table and key id, with the key-id filter of RemoveForeignKey.
            this._builder.Append(ProtectedStrings.Get(19714));
            this._builder.Append(EscapeText(newName));
            this._builder.Append(ProtectedStrings.Get(19764));
            this._builder.Append(this.ConvertToSql(tableIdFrom));
            this._builder.Append(ProtectedStrings.Get(18872));
            this._builder.Append(this.ConvertToSql(fkId));
            this._builder.AppendLine(ProtectedStrings.Get(90));
        }
        /// <summary>
        /// Takes no arguments and writes only fixed text: Add opening 16596 and 19812 on one line,
        /// then four fixed lines. Its output never varies between calls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CopyBinaries()
        {
            this._builder.Append(ProtectedStrings.Get(16596));
            this._builder.Append(ProtectedStrings.Get(19812));
            this._builder.AppendLine(ProtectedStrings.Get(19840));
            this._builder.AppendLine(ProtectedStrings.Get(19952));
            this._builder.AppendLine(ProtectedStrings.Get(20096));
            this._builder.AppendLine(ProtectedStrings.Get(20166)); }
        /// <summary>
        /// Writes opening 16830, 19812 and the fixed tail 20364, with no id. Its reach is set
        /// entirely by those fragments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DeleteBinaries()
        {
            this._builder.Append(ProtectedStrings.Get(16830));
            this._builder.Append(ProtectedStrings.Get(19812));
            this._builder.AppendLine(ProtectedStrings.Get(20364)); }
        /// <summary>
        /// ReadBinaryHeader leaves its last line open, so 20428 completes that statement and ends
        /// the line. ReadAllCompiled shares the header but ends with the plain terminator 90.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReadBinaries()
        {
            this.ReadBinaryHeader();
            this._builder.AppendLine(ProtectedStrings.Get(20428));
        }
        /// <summary>
        /// Writes one full line, then two fragments without a line end, finishing on 19812. Callers
        /// must append a tail straight after, or the next statement runs on from this one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadBinaryHeader()
        {
            this._builder.AppendLine(ProtectedStrings.Get(20488));
            this._builder.Append(ProtectedStrings.Get(20610));
            this._builder.Append(ProtectedStrings.Get(19812));
        }
        /// <summary>
        /// Writes no values: 16624 sits between two fixed parts, so nothing it matches on comes
        /// from an argument here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FindPackage()
        {
            this._builder.Append(ProtectedStrings.Get(20624));
            this._builder.Append(ProtectedStrings.Get(16624));
            this._builder.AppendLine(ProtectedStrings.Get(20672));
        }
        /// <summary>
        /// Adds nothing between the shared header and terminator 90, unlike ReadBinaries, which
        /// appends 20428.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReadAllCompiled()
        {
            this.ReadBinaryHeader();
            this._builder.AppendLine(ProtectedStrings.Get(90));
        }
        /// <summary>
        /// Like FindPackage, this writes fixed text only, over 19812 and ending with 20792.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FindObject()
        {
            this._builder.Append(ProtectedStrings.Get(20744));
            this._builder.Append(ProtectedStrings.Get(19812));
            this._builder.AppendLine(ProtectedStrings.Get(20792));
        }
        /// <summary>
        /// Writes five fixed lines, each ended by AppendLine, with no values and none of the target
        /// fragments the other methods use.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetLockInfo()
        {
            this._builder.AppendLine(ProtectedStrings.Get(20918));
            this._builder.AppendLine(ProtectedStrings.Get(21032));
            this._builder.AppendLine(ProtectedStrings.Get(21104));
            this._builder.AppendLine(ProtectedStrings.Get(21192));
            this._builder.AppendLine(ProtectedStrings.Get(21374));
        }
    }
}
