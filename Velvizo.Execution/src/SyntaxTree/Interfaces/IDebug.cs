/*
 * Collects debug Cell values by appending them, exposes them read-only, and can be cleared.
 */
using Velvizo.Extensibility.Operation;
using System.Collections.Generic;

namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public interface IDebug
	{
		void Clear();
		void Append(Cell value); 
		IReadOnlyList<Cell> List { get; }
	}
}
