/*
 * Holds the state of one form element: its id, its value, a value key and an optional checked
 * flag.
 */
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Front
{
	internal sealed class FormElementData
	{
		private string _elementId;
		private string _value;
		private string _valueKey;
		/// <summary>
		/// Nullable, so "not set" stays distinct from unchecked (false).
		/// </summary>
		private bool? _checked;

		public string ElementId {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _elementId; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _elementId = value; }
		}

		public string Value {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _value; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _value = value; }
		}

		public string ValueKey {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _valueKey; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _valueKey = value; }
		}

		public bool? Checked {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _checked; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _checked = value; }
		}
	}
}
