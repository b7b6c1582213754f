/*
 * Kinds of text section: regular, free text, event element or event name.
 */
namespace Velvizo.Execution.Services
{
	public enum TextSectionType
	{
		Regular,
		FreeText,
		EventElement,
		EventName
	}
}
