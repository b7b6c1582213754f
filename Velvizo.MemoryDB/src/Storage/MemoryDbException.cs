using System;

namespace Velvizo.MemoryDB.Storage
{
	/// <summary>
	/// Exception type thrown for internal errors that occour within the MemoryDB implementation.
	/// </summary>
	[Serializable]
	public class MemoryDbException : InvalidOperationException
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">Exception message.</param>
		public MemoryDbException(string message) : base(message) { }
	}
}
