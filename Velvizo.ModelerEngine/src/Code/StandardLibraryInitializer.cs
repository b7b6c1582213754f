/*
 * Builds a hard-coded catalogue of autocomplete tooltip metadata for the script editor. The
 * catalogue has two parts: named call libraries such as date, string, math, util, web, global and
 * the unnamed direct library, and per-HTML-element libraries that hold both calls and events. Load
 * fills the shared _meta field from the static Build methods, then AddFocusElements adds
 * focus-only element entries, and AddEvents attaches an event map to every element entry; that
 * order is required. Each entry passes through AddPair or AddEvent into BuildFunctionCallMetadata,
 * BuildStubSignature and ParseParameter, which turn a pipe-separated parameter string into ref,
 * out or in signature parameters.
 */
using System.Collections.Generic;
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Blocks;

namespace Velvizo.ModelerEngine.Code {
    /// <summary>
    /// Builds the autocomplete catalogue in one pass. Each library maps identifiers to tooltip
    /// metadata. Element libraries also carry an event map.
    /// </summary>
    internal sealed class StandardLibraryInitializer {
        /// <summary>
        /// These three identifiers are kept as constants and also used as keys in the web library.
        /// </summary>
        public const string Web = "web";        public const string EmailLoad = "email.load";        public const string Replace = "replace";
        /// <summary>
        /// Filled by Load and then extended by AddFocusElements and AddEvents. Those two methods
        /// assume this field is already set.
        /// </summary>
        private StandardLibraryMetadata _meta;

        /// <summary>
        /// Each call builds a new catalogue and replaces the previous one held in _meta.
        /// </summary>
        public StandardLibraryMetadata Load() {
            // Dictionary initialisers call Add, so a repeated library key or element type here
            // would throw while Load is running.
            _meta = new StandardLibraryMetadata {
                Libraries = new Dictionary<string, LibraryMetadata> {
                    { "date", BuildDateLibrary() },
                    { "string", BuildStringLibrary() },
                    { "math", BuildMathLibrary() },
                    { "util", BuildUtilLibrary() },
                    { "web", BuildWebLibrary() },
                    { "global", BuildGlobalElementMethods() },
                    { "", BuildDirectLibrary() },
                },
                Elements = new Dictionary<HtmlElementType, LibraryMetadata> {
                    { HtmlElementType.Table, BuildTableMetadata() },
                    { HtmlElementType.Component, BuildComponentMetadata() },
                    { HtmlElementType.Input, BuildInputMetadata() },
                    { HtmlElementType.Select, BuildSelectMetadata() },
                },
            };
            // This must run before AddEvents so that the focus-only element types also get their
            // initialize, resume, focus and blur events. None of these types may already be in
            // Elements, or Dictionary.Add throws.
            AddFocusElements();
            // Runs last because it walks every entry of Elements, including those added by
            // AddFocusElements.
            AddEvents();
            // The object returned is the one just stored in _meta. A later call to Load builds and
            // stores a new object rather than changing this one, so callers holding an earlier
            // result keep the earlier catalogue.
            return _meta;
        }

        /// <summary>
        /// Each Build method creates its own LibraryMetadata with a fresh Calls dictionary, so no
        /// two libraries share a call map and a name repeated across libraries does not collide.
        /// </summary>
        private static LibraryMetadata BuildDateLibrary() {
            var meta = new LibraryMetadata { Name = "date", Calls = new Dictionary<string, FunctionCallMetadata>() };
            // The parameter text splits on "|" into eight pieces, each starting with "@", so this
            // entry gets eight ref parameters named date, year, month, day, hour, minute, second
            // and timezone. Because the entry type is Function, its signature has ReturnsValue set
            // to true.
            AddPair(meta, "create", AutocompleteEntryType.Function, "@date|@year|@month|@day|@hour|@minute|@second|@timezone");
            AddPair(meta, "now", AutocompleteEntryType.Function, "@timezone");
            // This mixes prefixes. "(unix)" becomes an out parameter and "@timezone" becomes a ref
            // parameter named "timezone", so one signature can hold parameters of different kinds
            // in text order.
            AddPair(meta, "fromUnixMillis", AutocompleteEntryType.Function, "(unix)|@timezone");
            AddPair(meta, "getTimezones", AutocompleteEntryType.Function, "(@search)");
            AddPair(meta, "format", AutocompleteEntryType.Function, "@date|(pattern)");
            AddPair(meta, "formatUri", AutocompleteEntryType.Function, "@date|@guid|(params)");
            AddPair(meta, "formatId", AutocompleteEntryType.Function, "@date|@id|(params)");
            AddPair(meta, "formatApi", AutocompleteEntryType.Function, "@date|@identifier|(params)");
            // An empty parameter string makes BuildStubParameters return before splitting, so this
            // function's signature has no parameters at all.
            AddPair(meta, "formatFull", AutocompleteEntryType.Function, "");
            AddPair(meta, "formatStandard", AutocompleteEntryType.Function, "");
            AddPair(meta, "formatCustom", AutocompleteEntryType.Function, "");
            AddPair(meta, "dbDate", AutocompleteEntryType.Function, "");
            AddPair(meta, "dbTime", AutocompleteEntryType.Function, "");
            AddPair(meta, "add", AutocompleteEntryType.Function, "@date|(value)|(unit)");
            // "date" has neither an "@" nor a "(" prefix, so it becomes a single in parameter
            // whose name is exactly "date".
            AddPair(meta, "addYears", AutocompleteEntryType.Function, "date");
            AddPair(meta, "addMonths", AutocompleteEntryType.Function, "date");
            AddPair(meta, "addDays", AutocompleteEntryType.Function, "@date|(days)");
            AddPair(meta, "addHours", AutocompleteEntryType.Function, "date");
            AddPair(meta, "addMinutes", AutocompleteEntryType.Function, "date");
            AddPair(meta, "addSeconds", AutocompleteEntryType.Function, "date");
            AddPair(meta, "convertFromTimezone", AutocompleteEntryType.Function, "date");
            AddPair(meta, "convertToTimezone", AutocompleteEntryType.Function, "@date|(timezone)");
            AddPair(meta, "isBefore", AutocompleteEntryType.Function, "@date|(timezone)");
            AddPair(meta, "isAfter", AutocompleteEntryType.Function, "date");
            AddPair(meta, "isEqual", AutocompleteEntryType.Function, "@date|(value)|(unit)");
            AddPair(meta, "equalsToNow", AutocompleteEntryType.Function, "date");
            return meta;
        }

        private static LibraryMetadata BuildStringLibrary() {
            var meta = new LibraryMetadata { Name = "string", Calls = new Dictionary<string, FunctionCallMetadata>() };
            AddPair(meta, "empty", AutocompleteEntryType.Function, "@text");
            AddPair(meta, "create", AutocompleteEntryType.Function, "@list|@separator");
            AddPair(meta, "createLines", AutocompleteEntryType.Function, "@list");
            AddPair(meta, "createSentence", AutocompleteEntryType.Function, "@list");
            AddPair(meta, "createParagraphs", AutocompleteEntryType.Function, "@list");
            AddPair(meta, "createLanguageSentence", AutocompleteEntryType.Function, "@locale|@list");
            // This yields three parameters in order: a ref named "text", then two out parameters.
            // Because the out branch only removes the first character, their names are
            // "@separator)" and "stringSplitOptions)".
            AddPair(meta, "split", AutocompleteEntryType.Function, "@text|(@separator)|(stringSplitOptions)");
            AddPair(meta, "splitLines", AutocompleteEntryType.Function, "(@text)");
            AddPair(meta, "splitSentences", AutocompleteEntryType.Function, "(@text)");
            AddPair(meta, "substring", AutocompleteEntryType.Function, "@text|@startIndex|(@length)");
            AddPair(meta, "substringFrom", AutocompleteEntryType.Function, "(@text)");
            AddPair(meta, "substringTo", AutocompleteEntryType.Function, "@text|@index");
            AddPair(meta, "substringBefore", AutocompleteEntryType.Function, "@text");
            AddPair(meta, "substringAfter", AutocompleteEntryType.Function, "@text|@separator");
            AddPair(meta, "startsWith", AutocompleteEntryType.Function, "");
            AddPair(meta, "replace", AutocompleteEntryType.Function, "@text|@search|@replacement");
            AddPair(meta, "endsWith", AutocompleteEntryType.Function, "@text|@index");
            AddPair(meta, "contains", AutocompleteEntryType.Function, "@value");
            // The entry type here is Procedure, so BuildFunctionCallMetadata passes false and this
            // signature is built with ReturnsValue false, unlike the Function entries around it.
            AddPair(meta, "indexOf", AutocompleteEntryType.Procedure, "@text|@search");
            AddPair(meta, "lastIndexOf", AutocompleteEntryType.Function, "@text|@search");
            AddPair(meta, "replaceFirst", AutocompleteEntryType.Function, "@text|@search|@replacement");
            AddPair(meta, "replaceLast", AutocompleteEntryType.Function, "@text");
            AddPair(meta, "enclose", AutocompleteEntryType.Function, "@text");
            AddPair(meta, "equalIgnoreCase", AutocompleteEntryType.Function, "@text|@other");
            AddPair(meta, "containsIgnoreCase", AutocompleteEntryType.Function, "@text|@search");
            AddPair(meta, "isEmpty", AutocompleteEntryType.Function, "@text");
            AddPair(meta, "equals", AutocompleteEntryType.Function, "@text|@other");
            AddPair(meta, "compare", AutocompleteEntryType.Function, "@text|@separator");
            return meta;
        }

        private static LibraryMetadata BuildMathLibrary() {
            var meta = new LibraryMetadata { Name = "math", Calls = new Dictionary<string, FunctionCallMetadata>() };
            AddPair(meta, "max", AutocompleteEntryType.Function, "@value");
            AddPair(meta, "min", AutocompleteEntryType.Function, "@value");
            AddPair(meta, "abs", AutocompleteEntryType.Function, "@value");
            AddPair(meta, "square", AutocompleteEntryType.Function, "@value");
            AddPair(meta, "sqrt", AutocompleteEntryType.Function, "@value");
            AddPair(meta, "pow", AutocompleteEntryType.Function, "@base|@exponent");
            // "random" is unprefixed, so this signature gets one in parameter named "random", not
            // a ref parameter like the "@value" entries nearby.
            AddPair(meta, "log", AutocompleteEntryType.Function, "random");
            AddPair(meta, "ln", AutocompleteEntryType.Function, "@value");
            AddPair(meta, "ceil", AutocompleteEntryType.Function, "@value");
            AddPair(meta, "floor", AutocompleteEntryType.Function, "@value");
            AddPair(meta, "round", AutocompleteEntryType.Function, "@value|@digits");
            // Two ref parameters, "value" and "digits", are produced from this text, and
            // ReturnsValue is true because the entry is a Function.
            AddPair(meta, "isNaN", AutocompleteEntryType.Function, "@value|@digits");
            AddPair(meta, "randomDecimal", AutocompleteEntryType.Function, "");
            AddPair(meta, "random", AutocompleteEntryType.Function, "@maximum");
            AddPair(meta, "randomBetween", AutocompleteEntryType.Function, "");
            // As a Procedure, this entry gets ReturnsValue false while still carrying one ref
            // parameter named "value".
            AddPair(meta, "sign", AutocompleteEntryType.Procedure, "@value");
            AddPair(meta, "floorCents", AutocompleteEntryType.Function, "@value");
            AddPair(meta, "ceilCents", AutocompleteEntryType.Function, "@value");
            AddPair(meta, "calculateDiscount", AutocompleteEntryType.Function, "@base|@exponent");
            AddPair(meta, "subtractDiscount", AutocompleteEntryType.Function, "@value");
            AddPair(meta, "calculatePercentage", AutocompleteEntryType.Function, "@base|@exponent");
            AddPair(meta, "percentage", AutocompleteEntryType.Function, "@value");
            return meta;
        }

        private static LibraryMetadata BuildUtilLibrary() {
            var meta = new LibraryMetadata { Name = "util", Calls = new Dictionary<string, FunctionCallMetadata>() };
            AddPair(meta, "head", AutocompleteEntryType.Function, "@list");
            // The Field entry type is not Function, so this entry is built as non-returning. Its
            // parameter text is still parsed, giving one ref parameter named "list".
            AddPair(meta, "tail", AutocompleteEntryType.Field, "@list");
            AddPair(meta, "rest", AutocompleteEntryType.Function, "@list");
            AddPair(meta, "appendAll", AutocompleteEntryType.Procedure, "@list|@elements");
            AddPair(meta, "contains", AutocompleteEntryType.Function, "@list");
            AddPair(meta, "isNull", AutocompleteEntryType.Function, "@list");
            AddPair(meta, "isEmpty", AutocompleteEntryType.Function, "@value");
            AddPair(meta, "equals", AutocompleteEntryType.Function, "@value|@other");
            AddPair(meta, "isTrue", AutocompleteEntryType.Function, "@value|@other");
            AddPair(meta, "isFalse", AutocompleteEntryType.Function, "@value");
            // "(@text)" starts with "(", so this becomes an out parameter named "@text)"; the "@"
            // inside the parentheses does not make it a ref parameter.
            AddPair(meta, "isStringTrue", AutocompleteEntryType.Function, "(@text)");
            AddPair(meta, "isStringFalse", AutocompleteEntryType.Function, "(@text)");
            AddPair(meta, "fill", AutocompleteEntryType.Procedure, "@variable|@action");
            AddPair(meta, "log", AutocompleteEntryType.Procedure, "@text");
            AddPair(meta, "error", AutocompleteEntryType.Function, "@text");
            AddPair(meta, "exception", AutocompleteEntryType.Procedure, "@exception|(@at)");
            AddPair(meta, "unexpected", AutocompleteEntryType.Procedure, "@account|@ifMissing|(at)");
            // The parameter is an out parameter named "@script)", for the same reason as the other
            // parenthesised "@" names.
            AddPair(meta, "js", AutocompleteEntryType.Function, "(@script)");
            AddPair(meta, "jsProcedure", AutocompleteEntryType.Procedure, "(@text)");
            AddPair(meta, "newComponent", AutocompleteEntryType.Procedure, "(@text)");
            AddPair(meta, "regexMatch", AutocompleteEntryType.Function, "@value|@pattern");
            AddPair(meta, "regexReplace", AutocompleteEntryType.Procedure, "@target|@pattern|@replacement");
            return meta;
        }

        /// <summary>
        /// The web library holds functions, procedures and package entries together in one Calls
        /// dictionary, keyed by the full identifier text, dotted or not.
        /// </summary>
        private static LibraryMetadata BuildWebLibrary() {
            var meta = new LibraryMetadata { Name = "web", Calls = new Dictionary<string, FunctionCallMetadata>() };
            AddPair(meta, "setUrlInfo", AutocompleteEntryType.Procedure, "@url|@title|@description");
            AddPair(meta, "getPropertyValue", AutocompleteEntryType.Function, "");
            AddPair(meta, "setPropertyValue", AutocompleteEntryType.Procedure, "@map|@name|@value");
            // Six pieces give six ref parameters, from "url" through "resizable", on a
            // non-returning Procedure signature.
            AddPair(meta, "openCenteredPopup", AutocompleteEntryType.Procedure, "@url|@popupWidth|@popupHeight|@status|@autosize|@resizable");
            AddPair(meta, "openOverlayPopup", AutocompleteEntryType.Procedure, "@url|@popupWidth|@popupHeight");
            AddPair(meta, "htmlSafe", AutocompleteEntryType.Function, "");
            AddPair(meta, "urlEncode", AutocompleteEntryType.Function, "(@text)");
            AddPair(meta, "urlDecode", AutocompleteEntryType.Procedure, "@text");
            // Package entries share the call map with functions and procedures. Dotted names such
            // as "web.session" are stored as flat keys, not as nested libraries.
            AddPair(meta, Web, AutocompleteEntryType.Package, "@name");
            // Package entries are built like every other entry. Each one here gets a single ref
            // parameter named "name" and, not being Function, is marked non-returning.
            AddPair(meta, "web.authentication", AutocompleteEntryType.Package, "@name");
            AddPair(meta, "web.session", AutocompleteEntryType.Package, "@name");
            AddPair(meta, "getClientIp", AutocompleteEntryType.Procedure, "@clientIp");
            // The key comes from the EmailLoad constant, "email.load", so the class constant and
            // the dictionary key cannot drift apart.
            AddPair(meta, EmailLoad, AutocompleteEntryType.Procedure, "@toolbarMenu");
            AddPair(meta, "recreateEmails", AutocompleteEntryType.Procedure, "@segments");
            AddPair(meta, "continueSync", AutocompleteEntryType.Procedure, "");
            AddPair(meta, "scheduleStartSync", AutocompleteEntryType.Procedure, "");
            // The longest parameter text in the catalogue splits into ten ref parameters, from
            // "initThread" to "plugins", in the order written.
            AddPair(meta, "startSync", AutocompleteEntryType.Procedure, "@initThread|@stack|@definitions|@debugger|@records|@dependencies|@containers|@shortcuts|@queue|@plugins");
            AddPair(meta, "parseReport", AutocompleteEntryType.Function, "@text");
            AddPair(meta, "getNextRequestOrder", AutocompleteEntryType.Function, "(@text)");
            AddPair(meta, "sessionCreator", AutocompleteEntryType.Function, "@type");
            AddPair(meta, "addInfoMessage", AutocompleteEntryType.Procedure, "@message");
            AddPair(meta, "dealWithNoHandler", AutocompleteEntryType.Procedure, "@request");
            AddPair(meta, "onStarted", AutocompleteEntryType.Procedure, "@onDone");
            AddPair(meta, "registerReceiver", AutocompleteEntryType.Function, "@value|@pattern");
            AddPair(meta, "dealWithOriginal", AutocompleteEntryType.Procedure, "@request|@original");
            // Dotted names under "web.session" stay flat keys in this one dictionary. Looking up
            // "describe" alone will not find this entry; the whole string must match.
            AddPair(meta, "web.session.describe", AutocompleteEntryType.Function, "");
            // Uses the Replace constant, so this key must stay distinct from every other
            // identifier in the web library.
            AddPair(meta, Replace, AutocompleteEntryType.Procedure, "@target|@replacement");
            AddPair(meta, "web.session.validKeyOrEmptyApi", AutocompleteEntryType.Function, "");
            // This Function entry returns a value and takes one ref parameter named "type", built
            // the same way as the plain "sessionCreator" entry above.
            AddPair(meta, "web.session.describeByType", AutocompleteEntryType.Function, "@type");
            AddPair(meta, "web.session.concurrentSession", AutocompleteEntryType.Procedure, "@sessionIdentifier");
            AddPair(meta, "web.session.postConcurrentSession", AutocompleteEntryType.Procedure, "@sessionIdentifier");
            AddPair(meta, "web.session.setHasReconnect", AutocompleteEntryType.Procedure, "@value");
            AddPair(meta, "web.session.error", AutocompleteEntryType.Procedure, "@exception");
            AddPair(meta, "web.session.postClose", AutocompleteEntryType.Procedure, "@data|@report|@debuggerData");
            AddPair(meta, "web.session.serializeData", AutocompleteEntryType.Function, "");
            AddPair(meta, "web.session.appendEventOnErrors", AutocompleteEntryType.Function, "");
            AddPair(meta, "web.session.mergeReports", AutocompleteEntryType.Function, "");
            return meta;
        }

        /// <summary>
        /// Only two calls live here. Load registers them under the empty key, so a lookup with an
        /// empty library name reaches this dictionary.
        /// </summary>
        private static LibraryMetadata BuildDirectLibrary() {
            // The direct library is registered under the empty key and also has an empty Name.
            var meta = new LibraryMetadata { Name = "", Calls = new Dictionary<string, FunctionCallMetadata>() };
            // This entry gets a single ref parameter named "returnValue" and, as a Procedure, has
            // no return value in its signature.
            AddPair(meta, "return", AutocompleteEntryType.Procedure, "@returnValue");
            AddPair(meta, "newGuid", AutocompleteEntryType.Function, "(@format)");
            return meta;
        }

        /// <summary>
        /// These global calls live in this library's Calls dictionary. They are separate from the
        /// element Events maps built later, so "initialize" here does not clash with the
        /// "initialize" event that AddEvents adds to each element.
        /// </summary>
        private static LibraryMetadata BuildGlobalElementMethods() {
            var meta = new LibraryMetadata { Name = "global", Calls = new Dictionary<string, FunctionCallMetadata>() };
            AddPair(meta, "initialize", AutocompleteEntryType.Procedure, "@data");
            AddPair(meta, "startSync", AutocompleteEntryType.Procedure, "@action");
            AddPair(meta, "resumeFillable", AutocompleteEntryType.Function, "@data");
            AddPair(meta, "resumeFillableData", AutocompleteEntryType.Function, "@data");
            AddPair(meta, "resumeLoopable", AutocompleteEntryType.Function, "@action");
            AddPair(meta, "resumeLoopableData", AutocompleteEntryType.Procedure, "@data");
            AddPair(meta, "getInfoValues", AutocompleteEntryType.Procedure, "@action");
            AddPair(meta, "initializeCallbacks", AutocompleteEntryType.Procedure, "@callbacks");
            return meta;
        }

        #region HTML Elements
        /// <summary>
        /// The table library is the largest element library. Most entries take one ref parameter
        /// named "row", and names such as clear, focus and setValue also appear in the input and
        /// select libraries without conflict, because each library has its own dictionary.
        /// </summary>
        private static LibraryMetadata BuildTableMetadata() {
            var meta = new LibraryMetadata { Name = "table", Calls = new Dictionary<string, FunctionCallMetadata>() };
            AddPair(meta, "setRows", AutocompleteEntryType.Procedure, "@list");
            AddPair(meta, "clear", AutocompleteEntryType.Procedure, "(@row)");
            AddPair(meta, "clearSelectedRows", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "clearSelectedRow", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "selectRowValue", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "toggleSelectRowValue", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "areSelectedRows", AutocompleteEntryType.Procedure, "@handler");
            // The Field entry type makes this signature non-returning, and it carries one ref
            // parameter named "row".
            AddPair(meta, "hasSelectedRow", AutocompleteEntryType.Field, "@row");
            AddPair(meta, "selectedRow", AutocompleteEntryType.Procedure, "@row");
            // Unlike most table entries, this is a Function, so its signature is the one here with
            // ReturnsValue true, with one ref parameter "row".
            AddPair(meta, "sortColumn", AutocompleteEntryType.Function, "@row");
            AddPair(meta, "groupRows", AutocompleteEntryType.Function, "@row");
            AddPair(meta, "ungroupRows", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "showList", AutocompleteEntryType.Procedure, "@list");
            AddPair(meta, "setValue", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "addChangeHandler", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "rowText", AutocompleteEntryType.Procedure, "@column");
            AddPair(meta, "focus", AutocompleteEntryType.Procedure, "");
            AddPair(meta, "filterData", AutocompleteEntryType.Function, "@data");
            AddPair(meta, "setContextMenu", AutocompleteEntryType.Function, "@column");
            AddPair(meta, "setContextMenuOptions", AutocompleteEntryType.Procedure, "@list");
            AddPair(meta, "editBestTime", AutocompleteEntryType.Procedure, "@builder");
            AddPair(meta, "setPictureMapHandler", AutocompleteEntryType.Procedure, "@contextMenu");
            // ElementProperty entries go through the same signature builder and are marked as
            // non-returning.
            AddPair(meta, "elementType", AutocompleteEntryType.ElementProperty, "");
            // "(@total)" produces one out parameter named "@total)", and the Procedure type leaves
            // ReturnsValue false.
            AddPair(meta, "showTotal", AutocompleteEntryType.Procedure, "(@total)");
            AddPair(meta, "showDynamicTotal", AutocompleteEntryType.Procedure, "@action|@name");
            AddPair(meta, "clearDynamicTotal", AutocompleteEntryType.Procedure, "@name");
            AddPair(meta, "addRowGroupsHandler", AutocompleteEntryType.Procedure, "(@total)");
            // The parameter name here is "rows", from "@rows", not the "row" used by most table
            // entries.
            AddPair(meta, "rowGroups", AutocompleteEntryType.Procedure, "@rows");
            AddPair(meta, "setRowGroups", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "clearForceDirectAnchor", AutocompleteEntryType.Procedure, "@rows");
            AddPair(meta, "generateRowValues", AutocompleteEntryType.Procedure, "@values|@map");
            AddPair(meta, "addCell", AutocompleteEntryType.Procedure, "@cell");
            AddPair(meta, "setColumnCount", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "paginationCounts", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "headerTranslations", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "paginationPageCount", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "setKind", AutocompleteEntryType.Procedure, "@kind");
            AddPair(meta, "clearSortColumns", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "clearCustomSortColumns", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "clearGroupRows", AutocompleteEntryType.Procedure, "@row");
            AddPair(meta, "createColumn", AutocompleteEntryType.Procedure, "@row");
            return meta;
        }

        /// <summary>
        /// The component library holds calls only. The setPictureMap event that only component
        /// receives is added later by AddEvents.
        /// </summary>
        private static LibraryMetadata BuildComponentMetadata() {
            var meta = new LibraryMetadata { Name = "component", Calls = new Dictionary<string, FunctionCallMetadata>() };
            AddPair(meta, "show", AutocompleteEntryType.Procedure, "@toolbarMenu");
            AddPair(meta, "showPopup", AutocompleteEntryType.Procedure, "");
            AddPair(meta, "isShowing", AutocompleteEntryType.Function, "");
            AddPair(meta, "bestTimeActionsBuilder", AutocompleteEntryType.Procedure, "@builder");
            AddPair(meta, "edit", AutocompleteEntryType.Procedure, "@toolbarMenu");
            // The same "(@pictureMapId)" text is used for the component's setPictureMap event, so
            // both get an out parameter named "@pictureMapId)".
            AddPair(meta, "setPictureMapHandler", AutocompleteEntryType.Procedure, "(@pictureMapId)");
            AddPair(meta, "removePictureMap", AutocompleteEntryType.Procedure, "@value");
            return meta;
        }

        /// <summary>
        /// Input reuses several table call names in its own dictionary. Its event map, built later,
        /// ends with autoComplete.
        /// </summary>
        private static LibraryMetadata BuildInputMetadata() {
            var meta = new LibraryMetadata { Name = "input", Calls = new Dictionary<string, FunctionCallMetadata>() };
            AddPair(meta, "clear", AutocompleteEntryType.Procedure, "@row");
            // With an empty parameter string, this procedure has no parameters, while the table
            // entry of the same name takes a "row" ref parameter.
            AddPair(meta, "clearSelectedRow", AutocompleteEntryType.Procedure, "");
            AddPair(meta, "clearSelectedRows", AutocompleteEntryType.Procedure, "");
            AddPair(meta, "selectRowValue", AutocompleteEntryType.Procedure, "");
            AddPair(meta, "toggleSelectRowValue", AutocompleteEntryType.Procedure, "@total");
            AddPair(meta, "focus", AutocompleteEntryType.Procedure, "");
            // ElementProperty is not Function, so this property entry is built as non-returning
            // with no parameters, as in the table library.
            AddPair(meta, "elementType", AutocompleteEntryType.ElementProperty, "");
            return meta;
        }

        /// <summary>
        /// Select has three calls. In AddEvents it matches none of the Input, Table or Component
        /// checks, so it receives only the shared events.
        /// </summary>
        private static LibraryMetadata BuildSelectMetadata() {
            var meta = new LibraryMetadata { Name = "select", Calls = new Dictionary<string, FunctionCallMetadata>() };
            AddPair(meta, "showList", AutocompleteEntryType.Procedure, "@list");
            AddPair(meta, "setValue", AutocompleteEntryType.Procedure, "");
            AddPair(meta, "focus", AutocompleteEntryType.Procedure, "");
            return meta;
        }
        #endregion

        /// <summary>
        /// The list is read only once, here. Adding a type to it also gives that type events,
        /// because AddEvents runs after this method and walks every entry in Elements.
        /// </summary>
        private void AddFocusElements() {
            // These types have no call library in Load. Each one gets a focus-only library through
            // AddFocusElement.
            var focusElements = new List<HtmlElementType> {
                HtmlElementType.Details,
                HtmlElementType.Anchor,
                HtmlElementType.Iframe,
                HtmlElementType.Object,
                HtmlElementType.Audio,
                HtmlElementType.Video,
                HtmlElementType.Embed,
                HtmlElementType.Button
            };
            // Each type is added separately through Dictionary.Add, so listing the same type
            // twice, or a type already in Elements, would throw partway through Load.
            foreach (HtmlElementType elementType in focusElements) {
                AddFocusElement(elementType);
            }
        }

        private void AddEvents() {
            // Each pass changes only the library's Events map and never adds or removes keys in
            // Elements, so enumerating the dictionary while the loop runs stays valid.
            foreach (var pair in _meta.Elements) {
                AddEvents(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Replaces any existing event map for this element. Every element gets initialize and
        /// resume. The extra events depend on the element type, checked in order.
        /// </summary>
        private void AddEvents(HtmlElementType type, LibraryMetadata library) {
            // A fresh dictionary is created on every call, so the Add calls below start from an
            // empty map and never collide with events from an earlier run.
            library.Events = new Dictionary<string, FunctionCallMetadata>();
            AddEvent(library, "initialize", "");
            AddEvent(library, "resume", "");
            // Focus and blur are added only when this check returns true for the type. This covers
            // the element types with call libraries and those added by AddFocusElements.
            if (Velvizo.Execution.Compiling.Compilers.ElementEventNames.ElementAllowsFocus(type)) {
                AddEvent(library, "focus", "");
                AddEvent(library, "blur", "");
            }
            // Input and table return early, so they never reach the component branch below. Input
            // ends with autoComplete.
            if (type == HtmlElementType.Input) {
                // For input the event map ends up as initialize, resume, then focus and blur if
                // the focus check passed, then autoComplete, which is four events when focus is
                // allowed.
                AddEvent(library, "autoComplete", "");
                return;
            }
            // Every swipe event shares the same parameter string as secondaryNavigationAction.
            if (type == HtmlElementType.Table) {
                // Table events are added in this order after the shared ones:
                // secondaryNavigationAction and the three swipe events, each with one ref
                // parameter named "swipeLeft", then contextMenu with a ref parameter named
                // "contextMenu".
                AddEvent(library, "secondaryNavigationAction", "@swipeLeft");
                AddEvent(library, "swipeLeft", "@swipeLeft");
                AddEvent(library, "swipeRight", "@swipeLeft");
                AddEvent(library, "swipeDown", "@swipeLeft");
                AddEvent(library, "contextMenu", "@contextMenu");
                return;
            }
            // Only component gets setPictureMap. The select and focus-only types end with the
            // shared events.
            if (type == HtmlElementType.Component) {
                // Component keeps the shared events and adds this one. It is the one event built
                // here with a parameter from a parenthesised text, so its parameter is an out
                // parameter.
                AddEvent(library, "setPictureMap", "(@pictureMapId)");
            }
        }

        /// <summary>
        /// Events use the ElementEvent entry type. That type is not Function, so their signatures
        /// never return a value.
        /// </summary>
        private void AddEvent(LibraryMetadata library, string identifier, string parameters) {
            // Events.Add throws on a repeated identifier. The names AddEvents adds for any single
            // type are all distinct, so one call to AddEvents never adds the same event twice.
            library.Events.Add(identifier, BuildFunctionCallMetadata(AutocompleteEntryType.ElementEvent, identifier, parameters));
        }

        #region Build Metadata

        /// <summary>
        /// Each focus-capable element type gets its own library holding only a focus procedure. The
        /// library is named "global", not after the element. Add throws if the type is already
        /// present.
        /// </summary>
        private void AddFocusElement(HtmlElementType type) {
            var meta = new LibraryMetadata { Name = "global", Calls = new Dictionary<string, FunctionCallMetadata>() };
            // The only call in a focus-only library is a Procedure with no parameters, so its
            // signature is empty and non-returning.
            AddPair(meta, "focus", AutocompleteEntryType.Procedure, "");
            // The element type becomes a key in the same Elements dictionary that Load filled,
            // which is why these types later reach AddEvents.
            _meta.Elements.Add(type, meta);
        }

        /// <summary>
        /// Calls.Add throws on a repeated identifier within one library, so each name may appear
        /// only once per Build method. The same name in different libraries is fine, as with
        /// "startSync" in web and global.
        /// </summary>
        private static void AddPair(LibraryMetadata meta, string identifier, AutocompleteEntryType entryType, string parameters) {
            // The identifier is used both as the dictionary key and as the tooltip Identifier, so
            // the two always match for every call entry.
            meta.Calls.Add(identifier, BuildFunctionCallMetadata(entryType, identifier, parameters));
        }

        /// <summary>
        /// The tooltip starts at parameter 0 with identifier start index 0, and every entry is
        /// marked public.
        /// </summary>
        private static FunctionCallMetadata BuildFunctionCallMetadata(AutocompleteEntryType entryType, string identifier, string parameters) {
            // AddPair and AddEvent both use this builder. The only per-entry inputs are the entry
            // type, the identifier and the parameter text, and the Function check below is the
            // only way the entry type affects the signature.
            return new FunctionCallMetadata {
                EntryType = entryType,
                Tooltip = new FunctionCallTooltip {
                    CurrentParameterNumber = 0,
                    Identifier = identifier,
                    IdentifierStartIndex = 0,
                    IsPublic = true,
                    Signature = BuildStubSignature(entryType == AutocompleteEntryType.Function, parameters),
                }
            };
        }

        /// <summary>
        /// Only Function entries return a value. Procedure, Field, Package, ElementProperty and
        /// ElementEvent entries are built as non-returning.
        /// </summary>
        private static CompiledSignature BuildStubSignature(bool returnsValue, string parameters) {
            // The return flag is set before any parameters are added and is not changed
            // afterwards. Parameter parsing never affects whether the signature returns a value.
            var signature = new CompiledSignature { ReturnsValue = returnsValue };
            BuildStubParameters(signature, parameters);
            return signature;
        }

        private static void BuildStubParameters(CompiledSignature signature, string parameters) {
            // This check matters because "".Split('|') yields one empty piece. Without the early
            // return, ParseParameter("") would match neither prefix and add an in parameter with
            // an empty name.
            if (parameters.Length == 0) {
                return;
            }
            // Split keeps the pieces in text order, so parameter positions follow the written
            // order. Adjacent separators such as "a||b" would produce an empty middle piece and
            // therefore an unnamed in parameter.
            string[] parameterTexts = parameters.Split('|');
            foreach (string parameterText in parameterTexts) {
                // Each parsed parameter is appended to the signature's existing Parameters
                // collection in split order, one for each piece.
                signature.Parameters.Add(ParseParameter(parameterText));
            }
        }

        /// <summary>
        /// The prefix sets the parameter kind: "@" gives a ref parameter and "(" gives an out
        /// parameter. Anything else gives an in parameter.
        /// </summary>
        private static ISignatureParameter ParseParameter(string parameter) {
            // "@" is checked first, but "(@text)" starts with "(", so it becomes an out parameter,
            // not a ref.
            if (parameter.StartsWith("@")) {
                // Substring(1) removes only the leading "@". For example, "@timezone" gives the
                // name "timezone".
                return new SignatureParameterRef { Name = parameter.Substring(1) };
            }
            if (parameter.StartsWith("(")) {
                // Substring(1) removes only the first character and keeps the rest. For example,
                // "(pattern)" gives the name "pattern)", and "(@search)" gives "@search)".
                return new SignatureParameterOut { Name = parameter.Substring(1) };
            }
            // An unprefixed name such as "date" is kept exactly as written.
            return new SignatureParameterIn { Name = parameter };
        }
        #endregion
    }
}
