/*
 * Token kinds for CSS parsing: values, block open and close, semicolons, and an end-of-input
 * marker.
 */
using System;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

using Velvizo;
using Velvizo.Extensibility;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;

using Newtonsoft.Json;

namespace Velvizo.ModelerEngine.Styles {
    enum CssTokenType {
        Value,
        OpenBlock,
        CloseBlock,
        Semicolon,
        EOF
    }
}
