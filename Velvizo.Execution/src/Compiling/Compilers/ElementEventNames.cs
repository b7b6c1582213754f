/*
 * Builds the list of event names an HTML element type supports. Every type gets click and
 * double-click, types accepted by ElementAllowsFocus add focus and blur, and Select, Table and
 * Component each add their own extra events. The names are public constants so that other code can
 * match them.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Main;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace Velvizo.Execution.Compiling.Compilers
{
/// <summary>
/// Nombres de eventos soportados por los diferentes controles HTML
/// </summary>
public static class ElementEventNames
{
	public const String EventClick =       "OnClick";
	public const String EventDblClick =    "OnDoubleClick";
	public const String EventFocus =       "OnFocus";
	public const String EventBlur =        "OnBlur";
	public const String EventSearch =      "OnSearch";
	public const String EventMessage =     "OnMessage";
	public const String EventCellFocus =   "OnCellFocus";
	public const String EventCellBlur =    "OnCellBlur";
	public const String EventCellSearch =  "OnCellSearch";
	public const String EventCellClick =   "OnCellClick";
	public const String EventCellMessage = "OnCellMessage";
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static List<String> PopulateEventNames(HtmlElementType type)
	{
		// Click and double-click come first for every type, before any type-specific check.
		var events = new List<String>
		{
			EventClick,
			EventDblClick,
		};
		if (ElementAllowsFocus(type))
		{
			events.Add(EventFocus);
			events.Add(EventBlur);
		}
		// The branches exclude each other, so a type gets at most one extra group; e.g. Select
		// yields OnClick, OnDoubleClick, OnFocus, OnBlur and OnSearch.
		if (type == HtmlElementType.Select)
		{
			events.Add(EventSearch);
		}
		else if (type == HtmlElementType.Table)
		{
			// Table is not accepted by ElementAllowsFocus, so its list is the two click events
			// followed by these five cell events in this order.
			events.Add(EventCellMessage);
			events.Add(EventCellFocus);
			events.Add(EventCellBlur);
			events.Add(EventCellSearch);
			events.Add(EventCellClick);
		}
		else if (type == HtmlElementType.Component)
		{
			// Tables get a cell message event (row, column, value), components the plain one.
			events.Add(EventMessage);
		}
		// A new list is built on each call, so callers can change it without affecting other
		// calls.
		return events;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	public static Boolean ElementAllowsFocus(HtmlElementType type)
	{
		switch (type)
		{
			// Input and Select share this branch and both return true.
			case HtmlElementType.Input:
			case HtmlElementType.Select:
				return true;
			default:
				// Only edit, select and file elements take focus.
				return type == HtmlElementType.Input;
		}
	}
}
}
