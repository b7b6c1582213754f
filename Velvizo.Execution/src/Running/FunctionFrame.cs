/*
 * Holds one function call's locals: value slots and array slots indexed by variable id, plus named
 * cursors, all created in the constructor and accessed through ExecutionContext's current frame.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Running
{
    internal sealed class FunctionFrame
    {
        private readonly CompiledFunction _function;
        public CompiledFunction Function
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _function; }
        }

        private readonly Cell[] _variables;

        private readonly ITreeArray[] _arrays;

        private readonly Dictionary<string, ICursor> _cursors;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FunctionFrame(CompiledFunction function, Int32 variablesCount)
        {
            _function = function;
            // Sized variablesCount + 1, so ids 0 through variablesCount are valid; with
            // variablesCount 3 there are 4 slots and id 4 throws IndexOutOfRangeException.
            _variables = new Cell[variablesCount + 1];
            // The array's runtime element type is TreeArray, so SetArray with any other ITreeArray
            // implementation throws ArrayTypeMismatchException.
            ITreeArray[] arrays = new TreeArray[variablesCount + 1];
            _arrays = arrays;
            _cursors = new Dictionary<string, ICursor>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetVariable(Int32 row, Cell value)
        {
            _variables[row] = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Cell GetVariable(Int32 row)
        {
            return _variables[row];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITreeArray GetArray(Int32 row)
        {
            return _arrays[row];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetArray(Int32 row, ITreeArray tree)
        {
            _arrays[row] = tree;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddCursor(string cursorName, ICursor cursor)
        {
            // Adding a name that is already present throws ArgumentException.
            _cursors.Add(cursorName, cursor);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICursor GetCursor(string cursorName)
        {
            // Indexer lookup, so an unknown name throws KeyNotFoundException.
            return _cursors[cursorName];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveCursor(string cursorName)
        {
            // Removing a name that is not present does nothing.
            _cursors.Remove(cursorName);
        }
    }
}
