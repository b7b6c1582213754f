/*
 * Renders a tree of cells as indented JSON text into a shared StringBuilder. PrintTree picks the
 * form for each node and recurses into every child. A null node prints null, and a node without
 * children prints its root value through ToJSON. A node that contains key 0 prints as an array,
 * and any other node prints as an object with string labels. _indentation is shared state: each
 * opening bracket adds two spaces and each closing bracket removes them, so every Start or Begin
 * call must be paired with its End call. The static Print runs the whole walk from indentation 0
 * and returns the text.
 */
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Text;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
  internal sealed class TreeToJsonPrinter
  {
    private readonly ITreeArray _root;
    private readonly StringBuilder _builder;
    /// <summary>
    /// Current number of leading spaces; it changes during printing and returns to its starting
    /// value only after a balanced walk.
    /// </summary>
    private int _indentation;

    /// <summary>
    /// startingIndentation lets the output sit indented inside text that is already in the builder.
    /// </summary>
    public TreeToJsonPrinter(ITreeArray root, StringBuilder builder, int startingIndentation)
    {
      _root = root;
      _builder = builder;
      _indentation = startingIndentation;
    }

    public void Print()
    {
      PrintTree(_root);
    }

    private void PrintTree(ITreeArray tree)
    {
      if (tree == null)
      {
        _builder.Append("null");
        return;
      }

      // A node with no children is printed as a scalar, so an empty tree prints its RootValue
      // rather than {} or [].
      if (tree.ChildrenCount == 0)
      {
        PrintValue(tree.RootValue);
        return;
      }

      // Only key 0 is checked: a node with key 0 prints as an array, and its other keys are
      // dropped because PrintArray writes values only.
      if (tree.Contains(0))
      {
        PrintArray(tree);
      }
      else
      {
        PrintObject(tree);
      }
    }

    private void PrintObject(ITreeArray tree)
    {
      bool started = false;

      StartObject();
      
      foreach (var item in tree)
      {
        // The separator is written before the next label's line break, so each comma ends the
        // previous entry's line.
        PrintSeparator(ref started, ", ");

        PrintLabel((string)item.Key);
        PrintTree(item.Value);
      }

      EndObject();
    }

    private void PrintLabel(string label)
    {
      _builder.AppendLine();
      _builder.Append(' ', _indentation);
      // JsonConvert.ToString quotes and escapes the label, so a"b becomes "a\"b".
      _builder.Append(JsonConvert.ToString(label));
      _builder.Append(": ");
    }

    /// <summary>
    /// The first call only sets the flag and every later call writes the separator, giving n-1
    /// separators for n items.
    /// </summary>
    private void PrintSeparator(ref bool started, string separator)
    {
      if (started)
      {
        _builder.Append(separator);
      }
      else
      {
        started = true;
      }
    }

    private void StartObject()
    {
      _builder.Append(' ', _indentation);
      _builder.Append('{');
      _indentation += 2;
    }

    private void EndObject()
    {
      _builder.AppendLine();

      _indentation -= 2;
      _builder.Append(' ', _indentation);
      _builder.Append('}');
    }

    private void PrintArray(ITreeArray tree)
    {
      bool started = false;

      BeginArray();

      foreach (var item in tree)
      {
        PrintSeparator(ref started, ", ");
        PrintTree(item.Value);
      }

      EndArray();
    }

    /// <summary>
    /// Begins with a line break, so an array that follows a label opens on the next line.
    /// </summary>
    private void BeginArray()
    {
      _builder.AppendLine();
      _builder.Append(' ', _indentation);
      _builder.Append('[');
      _indentation += 2;
    }

    private void EndArray()
    {
      _builder.AppendLine();

      _indentation -= 2;
      _builder.Append(' ', _indentation);
      _builder.Append(']');
    }

    private void PrintValue(Cell value)
    {
      if (value == null)
      {
        _builder.Append("null");
        return;
      }

      var json = ToJSON(value);
      _builder.Append(json);
    }

    public static string ToJSON(Cell value)
    {
      switch (value.Type)
      {
        case CellDataTypeEnum.DataTypeString:
          return JsonConvert.ToString((string)value);
        case CellDataTypeEnum.DataTypeBool:
          return (bool)value ? "true" : "false";
        case CellDataTypeEnum.DataTypeDateTime:
          // Precision stops at seconds and no offset is written, so milliseconds and the DateTime
          // kind are lost.
          return "\"" + ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "\"";
        case CellDataTypeEnum.DataTypeNone:
          return "null";
        case CellDataTypeEnum.DataTypeTimeSpan:
          return GetDurationJSON((TimeSpan)value);
        default:
          // Other types, such as numbers, are inserted as their string form without quotes or
          // escaping.
          return (string)value;
      }
    }

    /// <summary>
    /// Builds an ISO 8601 style duration in which only the day part is optional: 1 day 2 h 3 min
    /// 4.5 s gives P1DT2H3M4.5S, and zero gives PT0H0M0S.
    /// </summary>
    private static string GetDurationJSON(TimeSpan t)
    {
      StringBuilder builder = new StringBuilder();
      builder.Append('P');

      if (t.Days != 0)
      {
        builder.Append(t.Days.ToString(CultureInfo.InvariantCulture));
        builder.Append('D');
      }

      builder.Append('T');

      builder.Append(t.Hours.ToString(CultureInfo.InvariantCulture));
      builder.Append('H');

      builder.Append(t.Minutes.ToString(CultureInfo.InvariantCulture));
      builder.Append('M');

      // Ticks below one millisecond are dropped; 4 s 500 ms gives 4.5.
      double seconds = t.Seconds + t.Milliseconds / 1000d;

      builder.Append(seconds.ToString(CultureInfo.InvariantCulture));
      builder.Append('S');

      return builder.ToString();
    }

        public static string Print(ITreeArray tree)
    {
      StringBuilder builder = new StringBuilder();
      TreeToJsonPrinter printer = new TreeToJsonPrinter(tree, builder, 0);
      printer.Print();
      return builder.ToString();
    }
  }
}
