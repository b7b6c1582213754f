namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    /// <summary>
    /// Pieces of the form source that DataEntrySourceBuilder writes, in the language of
    /// Velvizo.Execution: the form parameters, the load and confirm events, and the functions they
    /// call. Validate and save functions are functions with an out message that return true on
    /// success; the confirm functions declare that message and pass it to the error display.
    /// </summary>
    internal static class DataEntryTokens
    {
        // Sections
        public const string DATAENTRY = "// Data entry form";
        public const string OBJECT = "// Events";
        public const string END_EVENTS = "// Default values, validations and what follows a save";
        public const string ENTRY = "%ENTRY%";

        // Declarations and blocks
        public const string PIB = "parameters(";
        public const string CSB = ", ";
        public const string PFE = ");";
        public const string ONLOAD = "event onLoad() {";
        public const string ONCLICK = "event ";
        public const string ONCLICK_END = ".OnClick(sender, args) {";
        public const string FUNCTION = "procedure ";
        public const string FUNCTION_BEGIN = "() {";
        public const string IS = "function ";
        public const string IS_BEGIN = "(out message) {";
        public const string TO_SHOW_ERROR = "(message) {";
        public const string TO_SHOW_MESSAGE = "(message) {";
        public const string BEGIN = " {";
        public const string ELSE = "} else {";
        public const string END = "}";

        // Statements
        public const string IF = "if ";
        public const string PCC = "();";
        public const string CALL = "    ";
        public const string RETRY = "var message;";
        public const string IF_VALID_INSERT = "if ";
        public const string IF_VALID_UPDATE = "if ";
        public const string THEN = "(out message) and ";
        public const string PCC_THEN = "(out message) {";
        public const string FALSE_END = "(message);";
        public const string INSERT_FALSE = " = false;";
        public const string RECORD_SUCCESS = "(\"The record was saved.\");";
        public const string UPDATE_CACHE = "    // The record was inserted: refresh here what shows it.";
        public const string UPDATE_BROWSER = "    // The record was updated: refresh here what shows it.";
        public const string OPEN_INSERT = "// A new record: set the default values of the boxes here.";
        public const string CALL_CLEAR = "clearError();";

        // Validation
        public const string INSERT_RESULT = "message = \"\";";
        public const string RESULT_TRUE = "message = \"\";";
        public const string VALIDATE_INSERT = "// Check the values here; on a fault set message and return false.";
        public const string RESULT = "return true;";

        // Message display on the message element
        public const string SHOW_ERROR_TEXT = ".text = message;";
        public const string SHOW_ERROR_MSG = ".addclass(\"error\");";
        public const string CLEAR_ERROR_TEXT = ".text = \"\";";
        public const string SHOW_MESSAGE_TEXT = ".text = message;";
        public const string SHOW__CLEAR_END = ".removeclass(\"error\");";

        // Table access: foreach, insert and update with a result array ("id", "error", "errorMsg")
        public const string TABLE_PREFIX = "$";
        public const string PACKAGE_PREFIX = "$$";
        public const string DOT = ".";
        public const string FOREACH = "    foreach ";
        public const string IN = " in ";
        public const string WHERE = "where ";
        public const string EH = " == ";
        public const string EQ = " = ";
        public const string ASSIGN = "        ";
        public const string CSL = ",";
        public const string RESULT_VAR = "    var ";
        public const string SAVESEGMENT = ";";
        public const string DOLOOP = "    insert (ref ";
        public const string DOLOOP_UPDATE = "    update (ref ";
        public const string OPEN_CURSOR = ") ";
        public const string AUTO_NUMBER_CLEAR_RESULT = "[\"id\"];";
        public const string ON_ERROR = "    message = ";
        public const string ON_ERROR_RET = "[\"errorMsg\"];";
        public const string REGISTER_UPD = "    return not ";
        public const string REGISTER_OUT = "[\"error\"];";
    }

    /// <summary>
    /// Names the form's functions are asked for; the namer keeps them unless taken.
    /// </summary>
    internal static class EntryStepFunctions
    {
        public const string Entry = "entry";
        // The confirm button: the same name and bucket (ReservedIdentifier.Local) as the button
        // that DataEntryLayoutBuilder draws, so both get the same id.
        public const string Confirm = DataEntryLayoutBuilder.BtConfirm;
        public const string SetDefaultValues = "setDefaultValues";
        public const string LoadData = "loadData";
        public const string ConfirmInsert = "confirmInsert";
        public const string ValidateInsert = "validateInsert";
        public const string SaveInsert = "saveInsert";
        public const string AfterInsert = "afterInsert";
        public const string ConfirmUpdate = "confirmUpdate";
        public const string ValidateUpdate = "validateUpdate";
        public const string SaveUpdate = "saveUpdate";
        public const string AfterUpdate = "afterUpdate";
        public const string ClearError = "clearError";
        public const string ShowError = "showError";
        public const string ShowMessage = "showMessage";
        public const string DisablePKFields = "disablePKFields";
    }

    /// <summary>
    /// Step types, also used as namer buckets.
    /// </summary>
    internal static class DataEntryEngine
    {
        public const string FIELD = "field";
        public const string TEXTBOX = "textbox";
        public const string LOOKUP = "lookup";
    }

    /// <summary>
    /// Namer buckets; Local is the bucket of variables and element ids ("var").
    /// </summary>
    internal static class ReservedIdentifier
    {
        public const string Root = "root";
        public const string Reserved = "reserved";
        public const string Local = "var";
    }
}
