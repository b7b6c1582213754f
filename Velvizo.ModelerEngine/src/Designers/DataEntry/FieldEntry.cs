/*
 * Describes one form field by its table field number and name, and picks the editor controller
 * that suits that field's definition and data type. Category fields are checked first, so a
 * category gets a category editor whatever its data type; other fields are matched by data type to
 * a checkbox, a date editor or a text box with a given style.
 */
using Velvizo.ModelerEngine.Domains;

namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    public sealed class FieldEntry : IEntryStep
    {
        public const int MinOptionsCombo = 5;
        
        public int FieldNbr          { get; set; }
        public string Name           { get; set; }

        public string Type
        {
            get
            {
                return DataEntryEngine.FIELD;
            }
        }
        
        private IEntryStepController _controller;

        /// <summary>
        /// Builds the controller on the first call and returns that same instance afterwards, so
        /// the context passed on later calls is not used.
        /// </summary>
        public IEntryStepController GetController(DataEntryContext context)
        {
            if (_controller == null)
            {
                _controller = CreateController(context);
            }
            return _controller;
        }

        private IEntryStepController CreateController(DataEntryContext context)
        {
            var tableInfoField = context.Table.Fields[FieldNbr];
            FieldDefinitionRecord record = tableInfoField.CompiledFieldDefinition;

            if (record.IsCategory)
            {
                // Four or fewer category values give the small controller; five or more give the
                // large one, which draws a select element.
                if (record.CategoryValues.Count < MinOptionsCombo)
                {
                    return new SmallCategoryController(context, this);
                }
                return new LargeCategoryController(context, this);
            }

            var dt = tableInfoField.DataType;

            if (dt == Extensibility.Operation.DBDataTypes.DBTypeBool)
            {
                return new CheckboxController(context, this);
            }

            if (dt == Extensibility.Operation.DBDataTypes.DBTypeString)
            {
                return new TextFieldController(
                    context, this, "txtfield");
            }

            if (dt == Extensibility.Operation.DBDataTypes.DBTypeDate)
            {
                return new DatetimeFieldController(context, this);
            }

            if (dt == Extensibility.Operation.DBDataTypes.DBTypeInstant)
            {
                return new TextFieldController(
                    context, this, "miniinput");
            }

            if (dt == Extensibility.Operation.DBDataTypes.DBTypeNumeric)
            {
                return new TextFieldController(
                    context, this, "txtfield");
            }

            // Any data type not matched above gets a text box with the minitxtfield style.
            return new TextFieldController(
                context, this, "minitxtfield");
        }
    }
}
