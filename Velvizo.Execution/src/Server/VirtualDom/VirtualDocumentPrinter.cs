/*
 * Serializes a virtual DOM tree to HTML text in a StringBuilder, in three modes that walk the tree
 * the same way. Print emits attributes and events, Email emits attributes only, and Compile first
 * sets target on button elements and then prints as Print does. Each mode recurses through the
 * child's own method of the same mode, so one mode is used for the whole subtree. A nonzero prefix
 * rewrites every id attribute value so that several rendered documents can share one page without
 * id clashes.
 */
using System;
using System.Net;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.VirtualDom
{
  internal static class VirtualDocumentPrinter
  {

    /// <summary>
    /// The comment's OuterHtml is appended unchanged, with no encoding done here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Print(StringBuilder builder, VirtualComment comment)
    {
      builder.Append(comment.OuterHtml);
    }

    /// <summary>
    /// Holds upper-case names of void elements and is built on the first call to CheckInitialize.
    /// </summary>
    private static HashSet<string> _selfClosingTags;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void CheckInitialize()
    {
      if (_selfClosingTags == null)
        _selfClosingTags = new HashSet<string> {
          "AREA", "BASE", "BR", "COL", "COMMAND", "EMBED",
          "HR", "IMG", "INPUT", "KEYGEN", "LINK", "META", "PARAM",
          "SOURCE", "TRACK", "WBR"
        };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsSelfClosing(string upperTagName)
    {
      // Initialization must run before the lookup, because the set is null until the first call.
      CheckInitialize();
      return _selfClosingTags.Contains(upperTagName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Print(StringBuilder builder, VirtualElement element, int prefix)
    {
      // The header leaves the start tag open, with no closing '>', so that PrintTail can finish it
      // either as '>' or as ' />'.
      var hasChildren = PrintHeader(builder, element, prefix);
      PrintTail(builder, element, prefix, hasChildren);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool PrintHeader(StringBuilder builder, VirtualElement element, int prefix)
    {
      var hasChildren = element.ChildNodes.Count > 0;
      builder.Append("<");
      builder.Append(element.TagName);
      PrintAttributes(builder, element, prefix);
      // Events are printed after the attributes, inside the still-open start tag.
      PrintEvents(builder, element, prefix);
      return hasChildren;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Email(StringBuilder builder, VirtualElement element, int prefix)
    {
      // Email repeats the header steps but leaves out PrintEvents, so email output carries no
      // event markup.
      var hasChildren = element.ChildNodes.Count > 0;
      builder.Append("<");
      builder.Append(element.TagName);
      PrintAttributes(builder, element, prefix);
      EmailTail(builder, element, prefix, hasChildren);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Compile(StringBuilder builder, VirtualElement element, int prefix)
    {
      // The attribute has to be edited before PrintHeader runs, or the header would not include
      // it; this changes the element itself, not just the output.
      CompileAttributes(element);
      var hasChildren = PrintHeader(builder, element, prefix);
      CompileTail(builder, element, prefix, hasChildren);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void CompileAttributes(VirtualElement element)
    {
      if (element.IsButton)
        element.EditAttribute("target", "_blank");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PrintAttributes(StringBuilder builder, VirtualElement element, int prefix)
    {
      // A null value marks a flag attribute and prints only its name, as in ' disabled'; any other
      // value is HTML-encoded before it is written.
      foreach (var attribute in element.Attributes)
        if (attribute.Value == null)
          PrintFlagAttribute(builder, attribute.Key);
        else
          PrintAttribute(builder, attribute.Key, WebUtility.HtmlEncode(attribute.Value), prefix);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PrintEvents(StringBuilder builder, VirtualElement element, int prefix)
    {
      foreach (var e in element.Events.Values)
        e.PrintIfNeeded(builder, prefix);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PrintTail(StringBuilder builder, VirtualElement element, int prefix, bool hasChildren)
    {
      // Elements with children always get an explicit closing tag, even void ones, so 'br' with a
      // child prints '<br>…</br>'. An empty 'div' prints '<div></div>', while an empty 'br' prints
      // '<br />'.
      if (HasClosingTag(element, hasChildren))
      {
        builder.Append(">");
        foreach (var child in element.ChildNodes)
          child.Print(builder, prefix);
        PrintClosingTag(builder, element);
      }
      else
        builder.Append(" />");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PrintClosingTag(StringBuilder builder, VirtualElement element)
    {
      builder.Append("</");
      builder.Append(element.TagName);
      builder.Append(">");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool HasClosingTag(VirtualElement element, bool hasChildren)
    {
      // The tag name is upper-cased, so 'img' and 'IMG' both match the set.
      return hasChildren || !IsSelfClosing(element.TagName.ToUpperInvariant());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void EmailTail(StringBuilder builder, VirtualElement element, int prefix, bool hasChildren)
    {
      if (HasClosingTag(element, hasChildren))
      {
        builder.Append(">");
        foreach (var child in element.ChildNodes)
          child.Email(builder, prefix);
        PrintClosingTag(builder, element);
      }
      else
        builder.Append(" />");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void CompileTail(StringBuilder builder, VirtualElement element, int prefix, bool hasChildren)
    {
      if (HasClosingTag(element, hasChildren))
      {
        builder.Append(">");
        // Children are compiled as well, so nested buttons also get the target attribute.
        foreach (var child in element.ChildNodes)
          child.Compile(builder, prefix);
        PrintClosingTag(builder, element);
      }
      else
        builder.Append(" />");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PrintAttribute(StringBuilder builder, string name, string value, int prefix)
    {
      if (value == null)
      {
        PrintFlagAttribute(builder, name);
        return;
      }
      PrintNonFlagAttribute(builder, name, value, prefix);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PrintFlagAttribute(StringBuilder builder, string name)
    {
      builder.Append(" ");
      builder.Append(name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PrintNonFlagAttribute(StringBuilder builder, string name, string value, int prefix)
    {
      builder.Append(" ");
      builder.Append(name);
      builder.Append("=\"");
      PrintAttributeValue(builder, name, value, prefix);
      builder.Append("\"");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PrintAttributeValue(StringBuilder builder, string name, string value, int prefix)
    {
      // The name test ignores case, so both 'id' and 'ID' are prefixed. A prefix of zero leaves
      // every id unchanged.
      if (prefix != 0 && name.ToUpperInvariant() == "ID")
        builder.Append(BuildPrefix(prefix, value));
      else
        builder.Append(value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string BuildPrefix(int prefix, string id)
    {
      // With prefix 3 and id 'main' the result is 'x3xmain'. Invariant culture keeps the digits
      // free of any culture-specific formatting. In the attribute path the id has already been
      // HTML-encoded before it gets here.
      return "x" + prefix.ToString(CultureInfo.InvariantCulture) + "x" + id;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Print(StringBuilder builder, VirtualDocument document, int prefix)
    {
      // A document writes no markup of its own; its output is just its children in order.
      foreach (var child in document.ChildNodes)
        child.Print(builder, prefix);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Email(StringBuilder builder, VirtualDocument document, int prefix)
    {
      foreach (var child in document.ChildNodes)
        child.Email(builder, prefix);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Compile(StringBuilder builder, VirtualDocument document, int prefix)
    {
      foreach (var child in document.ChildNodes)
        child.Compile(builder, prefix);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Print(StringBuilder builder, VirtualText text)
    {
      // InnerHTML is appended as it is, so any escaping must already be present in the text node.
      builder.Append(text.InnerHTML);
    }
  }
}
