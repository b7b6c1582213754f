using System.Collections.Generic;
using Velvizo.ModelerEngine.Tables;

namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    /// <summary>
    /// Parameter bag for the DataEntry endpoint builder.
    /// Stores the ordered step sequence, confirmation flag, and base table id.
    /// </summary>
    public sealed class DataEntryParameters
    {

		private bool _confirmed;
        private long _baseTableId;
        private List<IEntryStep> _sequence;


		public bool Confirmed {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
				return _confirmed;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
				_confirmed = value;
			}
		}// end property



        /// <summary>
        /// The id of the TableInfo record acting as the base for this
        /// DataEntry endpoint. Changing it clears the step sequence.
        /// </summary>
        public long BaseTableId {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
				return _baseTableId;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                // Assigning the same id keeps the sequence; only a real change clears it, because
                // steps belong to a specific table.
                if(_baseTableId != value) {
                    // The list is cleared in place, so any caller holding a reference to Sequence
                    // sees it emptied.
                    Sequence.Clear();
                    _baseTableId = value;
                }
			}
		}// end property


        /// <summary>
        /// Ordered list of entry steps.
        /// </summary>
        public List<IEntryStep> Sequence {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
				return _sequence;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set {
				_sequence = value;
			}
		}// end property


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataEntryParameters()
        {
            Sequence = new List<IEntryStep>();
        }// end constructor
	}// end class
}// end namespace
