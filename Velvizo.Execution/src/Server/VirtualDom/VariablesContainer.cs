/*
 * Fixed-size storage of Cell variables and tree arrays addressed by row number. The two tables are
 * indexed independently of each other.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;
using System;

namespace Velvizo.Execution.Server.VirtualDom
{
    [Serializable]
    public sealed class VariablesContainer
    {
        private readonly Cell[] _variables;
        private readonly ITreeArray[] _arrays;

        public VariablesContainer(int size)
        {
            // Both tables get size + 1 slots, so rows 0 through size are valid. A container of
            // size 3 accepts rows 0 to 3 and throws IndexOutOfRangeException for row 4.
            _variables = new Cell[size + 1];
            // The array's runtime element type is TreeArray, so SetArray with any other ITreeArray
            // implementation throws ArrayTypeMismatchException.
            _arrays = new TreeArray[size + 1];
        }

        public void SetVariable(int row, Cell value)
        {
            _variables[row] = value;
        }

        public Cell GetVariable(int row)
        {
            return _variables[row];
        }

        public ITreeArray GetArray(int row)
        {
            return _arrays[row];
        }

        public void SetArray(int row, ITreeArray tree)
        {
            _arrays[row] = tree;
        }
    }
}
