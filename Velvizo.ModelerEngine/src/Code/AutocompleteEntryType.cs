using System;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Code {
    /// <summary>
    /// Autocomplete entri type
    /// </summary>
    public enum AutocompleteEntryType {
        /// <summary>
        /// None type
        /// </summary>
        None = 0,
        /// <summary>
        /// dolar symbol (Integra module function)
        /// </summary>
        DollarSymbol,
        /// <summary>
        /// Namespace type
        /// </summary>
        Package,
        /// <summary>
        /// Language keyword
        /// </summary>
        Keyword,


        /// <summary>
        /// Database table type
        /// </summary>
        Table,
        /// <summary>
        /// Database column type
        /// </summary>
        Field,
        /// <summary>
        /// Database Index type
        /// </summary>
        Index,
        /// <summary>
        /// Foreign key constraint type
        /// </summary>
        ForeignKey,


        /// <summary>
        /// Integra module type
        /// </summary>
        Module,


        /// <summary>
        /// Integra form type
        /// </summary>
        Form,
        /// <summary>
        /// ImageLib type
        /// </summary>
        ImageLib,
        /// <summary>
        /// Integra style type
        /// </summary>
        Style,


        /// <summary>
        /// Constant definition type
        /// </summary>
        Constant,
        /// <summary>
        /// Function definition type
        /// </summary>
        Function,
        /// <summary>
        /// Procedure definition type
        /// </summary>
        Procedure,
        /// <summary>
        /// Variable definition type
        /// </summary>
        Variable,
        /// <summary>
        /// Cursor definition type
        /// </summary>
        Cursor,
        /// <summary>
        /// Image type
        /// </summary>
        Image,


        /// <summary>
        /// Element type
        /// </summary>
        Element,
        /// <summary>
        /// Element property type
        /// </summary>
        ElementProperty,
        /// <summary>
        /// Element event type
        /// </summary>
        ElementEvent
    }
}
