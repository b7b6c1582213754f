/*
 * Describes a tree of views to read from a table: the requested field ids and, for each foreign
 * key, a child view of the related table. Callers build the tree with RequestField and
 * RegisterChildView. AddToSpecs then copies the whole tree into a CursorView, recursing into each
 * child view through AddForeignKey.
 */
namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    using Velvizo.Database.Operation;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    [Serializable]
    public sealed class CompiledView
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RequestField(int fieldId)
        {
            // Requesting a field that is already present leaves the set unchanged.
            if (!Fields.Contains(fieldId))
                Fields.Add(fieldId);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterChildView(int foreignKeyId, long foreignTableId, string fkName)
        {
            // The first registration for a foreign key id wins; later calls with another table id
            // or name are ignored.
            if (!ForeignKeys.ContainsKey(foreignKeyId))
                ForeignKeys.Add(foreignKeyId, new CompiledView
                {
                    TableId = foreignTableId,
                    ViewName = GetViewName(fkName),
                });
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        string GetViewName(string childFkName)
        {
            // For example, a parent view "Orders" and a key "Customer" give "Orders-Customer";
            // deeper levels keep appending segments.
            return $"{ViewName}-{childFkName}";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddToSpecs(CursorView view)
        {
            AddFields(view);
            AddForeignKeys(view);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AddFields(CursorView view)
        {
            // The set has no defined order, so the order of fields in the cursor view is not
            // defined either.
            foreach (var fieldId in Fields)
                view.Fields.Add(fieldId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AddForeignKeys(CursorView view)
        {
            foreach (var foreignKey in ForeignKeys)
            {
                // The child cursor view is created first, then filled recursively, so the
                // recursion depth equals the nesting depth of foreign keys.
                var foreignView = view.AddForeignKey(foreignKey.Value.ViewName, foreignKey.Key);
                foreignKey.Value.AddToSpecs(foreignView);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledView()
        {
            Fields = new HashSet<int>();
            ForeignKeys = new Dictionary<int, CompiledView>();
        }

        public long TableId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string ViewName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public HashSet<int> Fields { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Dictionary<int, CompiledView> ForeignKeys { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    }
}
