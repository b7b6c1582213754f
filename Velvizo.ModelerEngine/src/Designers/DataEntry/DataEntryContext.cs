/*
 * Holds the shared state for building one DataEntry endpoint: the parameters, the base table's
 * metadata looked up by BaseTableId, a StringBuilder for form markup and one for code, an
 * identifier namer, and the layout and source builders. The constructor creates the layout and
 * source builders last and passes itself to them, so they can read the FormBuilder and Namer that
 * are already set. Two per-field tables keyed by FieldNbr live here. One caches generated variable
 * names for the context's whole lifetime. The other is a saved-field set that BeginSave resets and
 * that RegisterSavedField and IsFieldSaved use during a save pass.
 */
using System.Collections.Generic;
using System.Text;
using Velvizo.ModelerEngine.Designers.Main;
using Velvizo.ModelerEngine.Tables;

namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    /// <summary>
    /// Central context object passed to all builders and controllers during
    /// DataEntry endpoint construction.  Owns the two StringBuilders
    /// (FormBuilder and CodeBuilder), the table metadata, and the identifier
    /// namer used to generate unique HTML IDs and C# identifiers.
    /// </summary>
    public sealed class DataEntryContext
    {
        private readonly IObjectBuildContext _buildContext;
        private readonly DataEntryParameters _parameters;
        private readonly StringBuilder _formBuilder;
        private readonly StringBuilder _codeBuilder;
        private readonly TableInfo _table;
        private readonly IdentifierNamer _namer;
        private readonly DataEntryLayoutBuilder _layout;
        private readonly DataEntrySourceBuilder _source;
        /// <summary>
        /// Maps a field number to its generated variable name; GetFieldVariableName fills it on
        /// demand and nothing clears it, so each field keeps one name for the context's lifetime.
        /// </summary>
        private readonly Dictionary<int, string> _fieldVariables;
        /// <summary>
        /// Field numbers registered since the last BeginSave; because it is a set, registering a
        /// field twice leaves a single entry.
        /// </summary>
        private readonly HashSet<int> _fieldsSaved;

        public IObjectBuildContext BuildContext {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
				return _buildContext;
			}// end method
		}// end property


        public DataEntryParameters Parameters {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
				return _parameters;
			}// end method
		}// end property

        /// <summary>
        /// The layout builder keeps this same instance and clears it at the start of each Build, so
        /// anything appended here before Build is discarded.
        /// </summary>
        public StringBuilder FormBuilder {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
				return _formBuilder;
			}// end method
		}// end property

        public StringBuilder CodeBuilder {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
				return _codeBuilder;
			}// end method
		}// end property

        public TableInfo Table {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
				return _table;
			}
        }

        public IdentifierNamer Namer {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
				return _namer;
			}
        }

        public DataEntryLayoutBuilder Layout {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
				return _layout;
			}
        }

        public DataEntrySourceBuilder Source {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
				return _source;
			}
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataEntryContext(IObjectBuildContext buildContext, DataEntryParameters parameters)
        {
            _fieldVariables = new Dictionary<int, string>();
            _fieldsSaved = new HashSet<int>();
            _buildContext = buildContext;
			_parameters = parameters;
            _formBuilder = new StringBuilder();
            _codeBuilder = new StringBuilder();
            _table = buildContext.GetTableStructure(parameters.BaseTableId);

            _namer = new IdentifierNamer(buildContext);
            // Must come after the FormBuilder and Namer assignments, because the layout builder
            // copies both references in its constructor and would otherwise hold nulls.
            _layout = new DataEntryLayoutBuilder(this);
            _source = new DataEntrySourceBuilder(this);
        }// end constructor


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void BeginSave() => _fieldsSaved.Clear();


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RegisterSavedField(int fieldNbr) => _fieldsSaved.Add(fieldNbr);


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsFieldSaved(int fieldNbr) => _fieldsSaved.Contains(fieldNbr);


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetFieldVariableName(TableInfo.FieldInfo field)
        {
            // The cache is keyed by FieldNbr, not by name. For example, field 3 named
            // "CustomerVat" asks the namer once for a "var" identifier built from "customervat",
            // and every later call for field 3 returns that cached string. This guard also keeps
            // the Add below from meeting a duplicate key.
            if(_fieldVariables.TryGetValue(field.FieldNbr, out var existing)) {
                return existing;
			}

			string variable = Namer.GetIdentifier("var", "", field.Name.ToLower());

			_fieldVariables.Add(field.FieldNbr, variable);

			return variable;
		}
    }// end class
}// end namespace
