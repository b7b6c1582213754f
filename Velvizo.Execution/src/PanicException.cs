namespace Velvizo.Execution
{
	/// <summary>
	/// Thrown by $panic; stops the script with the given text.
	/// </summary>
	public sealed class PanicException : System.Exception
	{
		public PanicException(string message) : base(message) { }
	}
}
