using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Running
{
    /// <summary>
    /// Holds, per parameter position, both a scalar cell and an array; the two arrays share the
    /// same length and indexing.
    /// </summary>
    public sealed class ExchangeRecord
    {
        readonly Cell[] _parameters;
        readonly ITreeArray[] _arrays;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parameterCount"></param>
        public ExchangeRecord(int parameterCount)
        {
            // Positions run from 0 to parameterCount - 1; an index outside that range throws
            // IndexOutOfRangeException. A negative count throws here.
            _parameters = new Cell[parameterCount];
            _arrays = new ITreeArray[parameterCount];
            // Size is fixed at construction and always equals the length of both arrays.
            Size = parameterCount;
        }

        /// <summary>
        /// Sets the value of a parameter at a given position.
        /// </summary>
        public void SetParameterValue(int position, Cell value)
        {
            _parameters[position] = value;
        }

        /// <summary>
        /// Gets the value of a parameter at a given position.
        /// </summary>
        public Cell GetParameterValue(int position)
        {
            // Returns the default Cell value for a position never set.
            return _parameters[position];
        }

        /// <summary>
        /// Assigns a value to an array at the given position.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="array"></param>
        public void SetArray(int position, ITreeArray array)
        {
            _arrays[position] = array;
        }

        /// <summary>
        /// Gets the value of an array at the given position.
        /// </summary>
        public ITreeArray GetArray(int position)
        {
            // Returns null for a position never assigned.
            return _arrays[position];
        }

        /// <summary>
        /// Gets the number of parameters in this record.
        /// </summary>
        public int Size { get; }
    }
}
