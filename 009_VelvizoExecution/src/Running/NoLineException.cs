using System;

using Velvizo.Execution.Types;
using Velvizo.Execution.Exceptions;
using Velvizo.Execution.Debugging;
using Velvizo.Execution.Compiling;
using Velvizo.Execution.Compiling.Code;
using Velvizo.Execution.Compiling.Document;
using Velvizo.Execution.Compiling.Deployment;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Parsing;

namespace Velvizo.Execution.Running
	{
	/// <summary>
	/// Carries the standard message and inner-exception constructors, so it can be raised and
	/// wrapped like any other exception.
	/// </summary>
	[Serializable]
	public class NoLineException : Exception
		{
		public NoLineException() { }
		public NoLineException(string message) : base(message) { }
		public NoLineException(string message, Exception inner) : base(message, inner) { }
		}
	}
