/*
 * Kinds of delta, numbered explicitly in groups of ten: element, attribute, text and class edits
 * from 1, lookups from 21, table rows and cell events from 31, components from 41, scripts, files,
 * address bar and icon from 51, and focus at 61.
 */
namespace Velvizo.Execution.Server.Delta
{
	public enum DeltaType
	{
		InsertElement = 1,
		EditAttribute = 2,
		RemoveAttribute = 3,
		EditText = 4,
		RemoveNode = 5,
		SwitchSiblings = 6,
		ClearContents = 7,
		AddClass = 8,
		RemoveClass = 9,
		AddAttribute = 10,
		ClearLookup = 21,
		AddLookupItem = 22,
		SetSelection = 23,
		DeleteTableRow = 31,
		InsertTableRow = 32,
		SwapTableRows = 33,
		SubscribeCellEvent = 34,
		UnsubscribeCellEvent = 35,
		InsertComponent = 41,
		ComponentStyle = 42,
		SetElementId = 43,
		SubmitJavascript = 51,
		IncludeJS = 52,
		IncludeCSS = 53,
		AppendScript = 54,
		DownloadFile = 55,
		SetAddressBar = 56,
		SetIcon = 57,
		ElementFocus = 61
	}
}
