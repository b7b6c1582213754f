/*
 * Colour categories for tokens, numbered from 1, so the default zero value names no category.
 */
namespace Velvizo.Execution.Lexing
{
	public enum TokenColorType
	{
		RegularText = 1,
		Comments = 2,
		Keywords = 3,
		Objects = 4,
		LiteralStrings = 5,
		LiteralNumbers = 6,
		Identifiers = 7
	}
}
