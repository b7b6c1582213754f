/*
 * Builds a CompiledSystem from package and table definitions fed in through begin and end calls.
 * Calls must be nested in this order: BeginPackage, then for each table BeginTable, its fields,
 * key positions, indexes and foreign keys, then EndTable, and finally EndPackage. The builder
 * tracks only one current package and one current table. Add calls therefore go to the latest
 * BeginTable, and a package joins the system only when EndPackage runs.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Database;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Main
{
    public sealed class SystemBuilder
    {
        public CompiledSystem System { [MethodImpl(MethodImplOptions.NoInlining)] get; }
        private string _currentPackageName;
        private long _currentPackageId;
        /// <summary>
        /// Set by BeginPackage; EndTable registers tables here, so a package must be begun before
        /// its tables end.
        /// </summary>
        private CompiledPackage _currentPackage;
        /// <summary>
        /// Replaced by each BeginTable; every Add call and EndTable act on this table.
        /// </summary>
        private CompiledTable _currentTable;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SystemBuilder()
        {
            System = new CompiledSystem();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeginPackage(long packageId, string packageName)
        {
            _currentPackage = new CompiledPackage(packageId);
            _currentPackageName = packageName;
            _currentPackageId = packageId;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EndPackage()
        {
            // The package is added with whatever tables were registered since BeginPackage; a
            // package that is never ended is not added.
            System.Packages.Add(_currentPackageId, _currentPackageName, _currentPackage);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeginTable(long tableId, string tableName)
        {
            _currentTable = new CompiledTable { Id = tableId, Name = tableName };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EndTable()
        {
            // The table is registered twice: by name and id in the current package, and as a whole
            // in the system.
            _currentPackage.RegisterTable(_currentTable.Name, _currentTable.Id);
            System.RegisterTable(_currentTable);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddField(int fieldId, string fieldName, bool autoNumber, int autoStart, DBDataTypes dataType, int maxLen)
        {
            _currentTable.RegisterField(fieldName, fieldId, autoNumber, autoStart, dataType, maxLen);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddPrimaryKeyPosition(int fieldId)
        {
            _currentTable.RegisterPrimaryKeyPosition(fieldId);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddIndex(int indexId, string indexName)
        {
            _currentTable.RegisterIndex(indexId, indexName);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddForeignKey(int fkId, string fkName, long foreignTableId)
        {
            _currentTable.RegisterForeignKey(fkName, fkId, foreignTableId);
        }
    }
}
