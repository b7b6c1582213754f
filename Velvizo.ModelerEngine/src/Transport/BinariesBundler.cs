/*
 * Builds a BinariesBundle that lists what must change to bring an environment's binaries up to
 * date since a given impact time. RunUpdate first gathers object ids from the dropped-object table
 * into Bundle.Deleted, unless the environment counts as new. It then gathers compiled items with
 * their package data into Bundle.Items. Both queries keep only rows whose second column is at or
 * after the stored impact time, so deletions are collected before installs.
 */
using Velvizo.Database.Impact;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Node;
using System;

namespace Velvizo.ModelerEngine.Transport
{
    /// <summary>
    /// Collects the binaries to delete and to install when updating an environment's binary installation.
    /// </summary>
    internal sealed class BinariesBundler
    {
        /// <summary>
        /// Cutoff time shared by both queries; it also decides whether the environment counts as
        /// new.
        /// </summary>
        private readonly DateTime  _lastImpact;

        /// <summary>
        /// Filled in place by RunUpdate; lists are only added to, so calling RunUpdate twice adds
        /// the same rows again.
        /// </summary>
        public BinariesBundle Bundle { get; private set; }

        public BinariesBundler(DateTime lastImpact)
        {
            Bundle = new BinariesBundle();
            _lastImpact = lastImpact;
        }
        
        public void RunUpdate(ITransaction solutionTx)
        {
            if (!IsNewEnvironment())
                DeleteBinaries(solutionTx);
            InstallBinaries(solutionTx);
        }

        private bool IsNewEnvironment()
        {
            // Any impact time before 1 January 2000, such as DateTime.MinValue, makes the
            // environment count as new, so RunUpdate skips the deletion step.
            return _lastImpact < new DateTime(2000, 1, 1);
        }
        /// <summary>
        /// Synchronize the assemblies to remove.
        /// </summary>
        private void DeleteBinaries(ITransaction solutionTx)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.DroppedObject);
            using (var cursor = solutionTx.Parent.CreateCursor(tableId, 1, 0))
            {
                long objectId = 0;

                cursor.Specs.AddField(1);
                // Inclusive bound: a row dropped exactly at the cutoff time is still collected.
                cursor.Specs.AddCondition(2, CursorConditionOperator.EqualOrHigher, _lastImpact);
                cursor.Open();
                while (cursor.Next())
                {
                    cursor.Read(1, out objectId);
                    Bundle.Deleted.Add(objectId);
                }
            }
        }
        /// <summary>
        /// Synchronize the assemblies to install.
        /// </summary>
        private void InstallBinaries(ITransaction solutionTx)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Compiled);
            using (var cursor = solutionTx.Parent.CreateCursor(tableId, 1, 0))
            {
                long objectId = 0;
                byte[] bytecode = null;
                int objectTypeId = 0;
                long packageId = 0;
                string objectName = null, packageName = null;

                cursor.Specs.AddFieldRange(1, 4);
                cursor.Specs.AddCondition(2, CursorConditionOperator.EqualOrHigher, _lastImpact);
                // Only compiled rows whose fourth column is false are added to the install list.
                cursor.Specs.AddEqualCondition(4, false);
                var packageView = cursor.Specs.BaseView.AddForeignKey("Package", 1);
                packageView.AddField(2);
                packageView.AddField(3);
                packageView.AddField(5);
                var packageNameView = packageView.AddForeignKey("PackageName", 1);
                packageNameView.AddField(2);
                cursor.Open();
                // Read positions follow the order the fields were added: 1 to 4 from the compiled
                // row, 5 to 7 from the Package join's fields 2, 3 and 5, and 8 from the
                // PackageName join's field 2.
                while (cursor.Next())
                {
                    cursor.Read(1, out objectId);
                    cursor.Read(3, out bytecode);
                    cursor.Read(5, out objectTypeId);
                    cursor.Read(6, out packageId);
                    cursor.Read(7, out objectName);
                    cursor.Read(8, out packageName);
                    Bundle.Items.Add(new CompiledItem { ObjectId = objectId, ObjectTypeId = objectTypeId, PackageId = packageId, Bytecode = bytecode, ObjectName = objectName, PackageName = packageName });
                }
            }
        }
    }
}
