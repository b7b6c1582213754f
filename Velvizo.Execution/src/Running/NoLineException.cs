/*
 * Defines an exception type with the three usual constructors and no members of its own, marked
 * serializable like its base.
 */
using System;

using Velvizo.Execution.Compiling;
using Velvizo.Execution.Compiling.Deployment;
using Velvizo.Execution.Compiling.Deployment.Blocks;

namespace Velvizo.Execution.Running
	{
	[Serializable]
	public class NoLineException : Exception
		{
		public NoLineException() { }
		public NoLineException(string message) : base(message) { }
		public NoLineException(string message, Exception inner) : base(message, inner) { }
		}
	}
