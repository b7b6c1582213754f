using System;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

using Velvizo;
using Velvizo.Extensibility;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;
using Velvizo.Device.Interfaces;
using Velvizo.Execution.Elements.Core;
using Velvizo.Execution.Elements.Parameters;

using Newtonsoft.Json;
using Env = Velvizo.Environment;

namespace Velvizo.ModelerEngine.Styles {
    /// <summary>
    /// Token kinds of the style sheet tokenizer; EOF ends the token stream.
    /// </summary>
    enum CssTokenType {
        Value,
        OpenBlock,
        CloseBlock,
        Semicolon,
        EOF
    }
}
