/*
 * Generates the form markup and client script for a field whose allowed values form a compiled
 * list of categories, shown as one radio button per category. Draw writes the radios to the form
 * builder, while the other members append script to the code builder: a reader function that
 * returns the checked category's value, a writer function that checks the radio matching a value,
 * and calls to them for loading, saving, focusing and disabling. Every member walks CategoryValues
 * in the same order and derives each radio's id from its position through GetRadioId, so the ids
 * in the markup match those in the script.
 */
using System;
using System.Globalization;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Domains;
using Velvizo.ModelerEngine.Tables;

namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    internal sealed class SmallCategoryController : IEntryStepController
    {
        private readonly DataEntryContext _context;
        private readonly FieldEntry _entry;
        /// <summary>
        /// Name of the generated reader function, which Save and BeforeSaveInsert call to obtain
        /// the selected value.
        /// </summary>
        private readonly string _read;
        /// <summary>
        /// Name of the generated writer function; Load calls it with the cursor's field value.
        /// </summary>
        private readonly string _write;
        /// <summary>
        /// Parameter name of the writer function, built from the table field's name rather than the
        /// entry's name.
        /// </summary>
        private readonly string _variable;
        private readonly TableInfo.FieldInfo _field;

        public SmallCategoryController(DataEntryContext context, FieldEntry entry)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _entry = entry;
            // The entry's FieldNbr indexes the table's fields, so it must be a valid position in
            // Fields.
            _field = _context.Table.Fields[_entry.FieldNbr];
            _read = context.Namer.GetIdentifier("getValue", "EER", _entry.Name);
            _write = context.Namer.GetIdentifier("setValue", "EER", _entry.Name);
            _variable = context.Namer.GetIdentifier("", "CER", _field.Name);
        }

        public void OnLoad() { }

        /// <summary>
        /// Emits the reader and writer functions that Load, Save and BeforeSaveInsert refer to by
        /// name.
        /// </summary>
        public void Additions()
        {
            AddReader();
            AddWriter();
        }

        private void AddReader()
        {
            var sb = _context.CodeBuilder;

            sb.Append("function ");
            sb.Append(_read);
            sb.AppendLine("()");
            // Counts the categories handled so far; it selects the radio id and decides whether an
            // else must precede the next if.
            int index = 0;
            foreach (var category in _field.CompiledFieldDefinition.CategoryValues)
            {
                var radioId = GetRadioId(index);

                _context.Source.Indent(1);
                if (index > 0)
                    sb.Append("else ");
                sb.Append("if (");
                sb.Append(radioId);
                sb.AppendLine(".checked)");
                _context.Source.Indent(2);
                sb.Append("return ");
                sb.Append(CategoryValueToCode(category.Value));
                sb.AppendLine(";");

                index++;
            }
            _context.Source.Indent(1);
            // With no categories index stays 0, so no else is written and the function just
            // returns null; otherwise null is returned when no radio is checked.
            if (index > 0)
                sb.AppendLine("else");
            _context.Source.Indent(2);
            sb.AppendLine("return null;");
            _context.Source.Indent(1);
            sb.AppendLine("}");
            sb.AppendLine("}");
            sb.AppendLine();
        }

        private void AddWriter()
        {
            var sb = _context.CodeBuilder;

            sb.Append("function ");
            sb.Append(_write);
            sb.Append("(");
            sb.Append(_variable);
            sb.AppendLine(")");
            int index = 0;
            // Emits an else-if chain that checks the radio whose category equals the argument; a
            // value matching no category gets no branch, so no radio is changed.
            foreach (var category in _field.CompiledFieldDefinition.CategoryValues)
            {
                var radioId = GetRadioId(index);

                _context.Source.Indent(1);
                if (index > 0)
                    sb.Append("else ");
                sb.Append("if (");
                sb.Append(_variable);
                sb.Append(" == ");
                sb.Append(CategoryValueToCode(category.Value));
                sb.AppendLine(")");
                _context.Source.Indent(2);
                sb.Append(radioId);
                sb.AppendLine(".checked = true;");

                index++;
            }
            _context.Source.Indent(1);
            sb.AppendLine("}");
            sb.AppendLine("}");
            sb.AppendLine();
        }

        public void DisableOnUpdate()
        {
            var sb = _context.CodeBuilder;
            for (int i = 0; i < _field.CompiledFieldDefinition.CategoryValues.Count; i++)
            {
                var radioId = GetRadioId(i);
                _context.Source.Indent(1);
                sb.Append(radioId);
                sb.AppendLine(".disabled = true;");
            }
        }

        /// <summary>
        /// Turns a stored category value into a script literal: for a numeric field "3" stays 3,
        /// otherwise A becomes "A" in double quotes, so comparisons in the writer and values
        /// returned by the reader keep the field's type.
        /// </summary>
        private string CategoryValueToCode(string storedValue)
        {
            if(_field.DataType == DBDataTypes.DBTypeNumeric)
                return storedValue; // the value itself, without quote
            else
                return "\"" + storedValue + "\"";
        }

        public void Draw()
        {
            var sb = _context.FormBuilder;

            _context.Layout.UpperLeftTitle(_entry.Name, "");
            sb.Append("<td>");

            int index = 0;
            foreach (var category in _field.CompiledFieldDefinition.CategoryValues)
            {
                var radioId = GetRadioId(index);
                sb.Append("<input type='radio' id='");
                sb.Append(radioId);
                sb.Append("' name='");
                // All radios share the field name as their group name, so the browser lets only
                // one of them be checked at a time.
                sb.Append(_field.Name);
                sb.Append("' value='");
                // Value and label are HTML-encoded before going into the attribute and the text.
                sb.Append(System.Web.HttpUtility.HtmlEncode(category.Value));
                sb.Append("' />");
                sb.Append(System.Web.HttpUtility.HtmlEncode(category.Text));

                sb.Append("&nbsp;&nbsp;");
                index++;
            }

            sb.Append("</td>");
        }

        /// <summary>
        /// Appends the position to the field name, so field Color at index 2 passes "Color2" to the
        /// namer; callers must use the CategoryValues order for the ids to agree.
        /// </summary>
        private string GetRadioId(int index) => _context.Namer.GetIdentifier("getValue", "EER", _field.Name + index.ToString(CultureInfo.InvariantCulture));

        public void Load()
        {
            var sb = _context.CodeBuilder;
            // Fills the radios by passing the standard cursor's field value to the writer
            // function.
            var table = _context.Namer.GetStandardCursor();
            _context.Source.Indent(2);
            sb.Append(_write);
            sb.Append('(');
            sb.Append(table);
            sb.Append('.');
            sb.Append(_field.Name);
            sb.AppendLine(");");
        }

        public void BeforeSaveInsert()
        {
            // Only primary-key fields have their field variable set before an insert, taking the
            // value the reader function returns.
            if (_context.Table.IsFieldInPrimaryKey(_field.FieldNbr))
            {
                var sb = _context.CodeBuilder;
                var v = _context.GetFieldVariableName(_field);
                _context.Source.Indent(1);
                sb.Append(v);
                sb.Append(" = ");
                sb.Append(_read);
                sb.AppendLine("();");
            }
        }

        public void BeforeSaveUpdate()
        {
        }

        /// <summary>
        /// Save registers the field, so after that this returns false and the field is not written
        /// again.
        /// </summary>
        public bool NeedSave() => !_context.IsFieldSaved(_field.FieldNbr);

        public void Save()
        {
            var sb = _context.CodeBuilder;
            var table = _context.Namer.GetStandardCursor();
            _context.Source.Indent(2);
            sb.Append(table);
            sb.Append('.');
            sb.Append(_field.Name);
            sb.Append(" = ");
            sb.Append(_read);
            sb.Append("();");
            _context.RegisterSavedField(_field.FieldNbr);
        }

        public void Focus()
        {
            var sb = _context.CodeBuilder;
            // With no categories there is no radio to focus, so nothing is emitted.
            if(_field.CompiledFieldDefinition.CategoryValues.Count > 0)
            {
                _context.Source.Indent(1);
                var firstRadioId = GetRadioId(0);
                sb.Append(firstRadioId);
                sb.AppendLine(".focus();");
            }
        }

        /// <summary>
        /// Only primary-key fields report that their radios need disabling on update.
        /// </summary>
        public bool NeedDisableOnUpdate() => _context.Table.IsFieldInPrimaryKey(_field.FieldNbr);
    }
}
