/*
 * Classifies what an element identifier refers to: attribute, text, value key or other.
 */
namespace Velvizo.Execution.Compiling.Main
{
	public enum ElementIdentifierType
	{
		Attribute,
		Text,
		ValueKey,
		Other
	}
}
