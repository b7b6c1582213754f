/*
 * Kinds of user object with explicit values; None is 0 and no member has the value 1.
 */
namespace Velvizo.Execution.Server.Front
{
	public enum UserObjectType
	{
		None = 0,
		Folder = 2,
		Domain = 3,
		Table = 4,
		Module = 5,
		Style = 6,
		Form = 7,
		ImageLib = 8
	}
}
