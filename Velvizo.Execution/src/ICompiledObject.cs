namespace Velvizo.Execution
{
	/// <summary>
	/// Marks an object that the compiler stores as a unit (a module, an image library).
	/// </summary>
	public interface ICompiledObject
	{
	}
}
