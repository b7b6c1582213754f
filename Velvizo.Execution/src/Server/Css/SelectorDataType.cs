/*
 * Kinds of CSS selector data: empty, element, class or other.
 */
namespace Velvizo.Execution.Server.Css
{
	public enum SelectorDataType
	{
		Empty,
		Element,
		Class,
		Other
	}
}
