/*
 * Interface whose implementers take cursor specs and a connection in OpenCursor, expose the
 * resulting Cell values by integer key, and reset through Clear.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Velvizo.Database;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Adapters.Firebird
{
	interface ICursorCodeBuilder
	{
		void Clear();
		void OpenCursor(CursorSpecs specs, IConnection db);
		/// <summary>
		/// Callers get a read-only view, so entries can only change through the implementer.
		/// </summary>
		IReadOnlyDictionary<int, Cell> Parameters { get; }
	}
}
