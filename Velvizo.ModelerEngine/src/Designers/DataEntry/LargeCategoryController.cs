/*
 * Generates the editor for a category field as a drop-down list holding every category value, and
 * emits the script lines that load, read, focus and disable it. The single element id is fixed in
 * the constructor through the shared namer, and all script output goes to the context's code
 * builder after an indent set on its source. Save registers the field in the context so NeedSave
 * reports it as done afterwards, and primary key fields also get a variable assignment before
 * insert and are disabled on update.
 */
using System.Text;
using Velvizo.ModelerEngine.Domains;
using static Velvizo.ModelerEngine.Tables.TableInfo;

namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    internal sealed class LargeCategoryController : IEntryStepController
    {
        private readonly DataEntryContext _context;
        private readonly FieldEntry _entry;
        private readonly string _elementId;
        private readonly FieldInfo _field;

        public LargeCategoryController(DataEntryContext context, FieldEntry entry)
        {
            _context = context;
            _entry = entry;
            
            // Uses the entry name itself, with no suffix, under the textbox bucket and FIELD
            // prefix.
            _elementId = 
                context.Namer.GetIdentifier(
                    DataEntryEngine.TEXTBOX, DataEntryEngine.FIELD,
                    entry.Name);

            _field = context.Table.Fields[entry.FieldNbr];
        }

        public void OnLoad()
        {
            /*Empty*/
        }

        public void Draw()
        {
            _context.Layout.UpperLeftTitle(_entry.Name, _elementId);
            PrintSelectElement(_field, _elementId);
        }
        
        /// <summary>
        /// Each option's value and visible text are HTML-encoded, so characters such as &lt; or '
        /// in category data are written as entities rather than as markup.
        /// </summary>
        private void PrintSelectElement(FieldInfo field, string id)
        {
            StringBuilder builder = _context.FormBuilder;
            builder.Append("<select class='txtfield' id='");
            builder.Append(id);
            builder.Append("'>");

            foreach (CategoryValue v in field.CompiledFieldDefinition.CategoryValues)
            {
                builder.Append("<option value='");
                builder.Append(System.Web.HttpUtility.HtmlEncode(v.Value));
                builder.Append("'>");
                builder.Append(System.Web.HttpUtility.HtmlEncode(v.Text));
                builder.Append("</option>");
            }

            builder.Append("</select>");
        }

        public void Load()
        {
            StringBuilder builder = _context.CodeBuilder;
            string cursor = _context.Namer.GetStandardCursor();
            
            // Loading uses an indent of two levels, while the focus and disable code uses one.
            _context.Source.Indent(2);
            builder.Append(_elementId);
            // Selects the option matching the cursor's value for this field.
            builder.Append(".selectValueOn(");
            builder.Append(cursor);
            builder.Append(".");
            builder.Append(_field.Name);
            builder.AppendLine(", true);");
        }
        
        public void BeforeSaveInsert()
        {
            // Same primary key test as NeedDisableOnUpdate; non-key fields emit nothing here.
            if (_context.Table.IsFieldInPrimaryKey(_field.FieldNbr))
            {
                StringBuilder builder = _context.CodeBuilder;
                string name = _context.GetFieldVariableName(_field);
                
                _context.Source.Indent(1);
                builder.Append(name);
                builder.Append(" = ");
                builder.Append(_elementId);
                builder.AppendLine( ".readValueOn();");
            }
        }

        public void BeforeSaveUpdate()
        {
            // Empty
        }

        public bool NeedSave()
        {
            return !_context.IsFieldSaved(_field.FieldNbr);
        }

        public void Save()
        {
            StringBuilder builder = _context.CodeBuilder;
            string cursor = _context.Namer.GetStandardCursor();
            
            _context.Source.Indent(2);
            builder.Append(cursor);
            builder.Append(".");
            builder.Append(_field.Name);
            builder.Append(" = ");
            builder.Append(_elementId);
            builder.Append(".readValueOn();");

            // After this, NeedSave returns false for the field, which prevents a second
            // assignment.
            _context.RegisterSavedField(_field.FieldNbr);
        }

        public void Additions()
        {
            /*Empty*/
        }

        public void Focus()
        {
            StringBuilder builder = _context.CodeBuilder;

            _context.Source.Indent(1);
            builder.Append(_elementId);
            builder.AppendLine(".focus();");
        }

        public bool NeedDisableOnUpdate()
        {
            return _context.Table.IsFieldInPrimaryKey(_field.FieldNbr);
        }

        public void DisableOnUpdate()
        {
            StringBuilder builder = _context.CodeBuilder;
            
            _context.Source.Indent(1);
            builder.Append(_elementId);
            builder.AppendLine(".disable();");
        }
    }
}
