/*
 * Parses a JSON string into a tree by walking reader tokens recursively. Read pulls the first
 * token, then ReadValue consumes one whole value, descending into objects and arrays. Each call
 * leaves the reader on that value's last token.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    /// <summary>
    /// Reads JSON into an ITreeArray, the inverse of TreeToJsonPrinter: an object's members become
    /// children keyed by name, an array's items children keyed 0, 1, 2..., and a plain value the
    /// node's root value.
    /// </summary>
    internal sealed class JsonToTreeReader
    {
        private readonly JsonTextReader _reader;
        private readonly ITreeArray _target;

        public JsonToTreeReader(string json, ITreeArray target)
        {
            // Decimal float handling keeps numbers such as 0.1 exact. DateTime handling turns date
            // strings into DateTime values that ToCell stores as dates.
            _reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.DateTime, FloatParseHandling = FloatParseHandling.Decimal };
            _target = target;
        }

        public void Read()
        {
            // An empty string yields no token, so the target is left unchanged.
            if (_reader.Read())
                ReadValue(_target);
        }

        private void ReadValue(ITreeArray node)
        {
            switch (_reader.TokenType)
            {
                case JsonToken.StartObject:
                    while (_reader.Read() && _reader.TokenType == JsonToken.PropertyName)
                    {
                        var name = (string)_reader.Value;
                        // Moves from the property name to the first token of its value, which
                        // ReadValue expects to be current.
                        _reader.Read();
                        ReadValue(node.AddChild(name));
                    }
                    break;
                case JsonToken.StartArray:
                    int index = 0;
                    while (_reader.Read() && _reader.TokenType != JsonToken.EndArray)
                        ReadValue(node.AddChild((Cell)index++));
                    break;
                default:
                    node.RootValue = ToCell(_reader.Value);
                    break;
            }
        }

        private static Cell ToCell(object value)
        {
            switch (value)
            {
                // A JSON null token reaches here with a null value and becomes an empty cell.
                case null: return new Cell();
                case string s: return s;
                case bool b: return b;
                case long l: return l;
                case decimal d: return d;
                case double f: return f;
                case DateTime t: return t;
                default: return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
