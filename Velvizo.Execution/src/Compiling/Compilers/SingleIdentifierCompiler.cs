using Velvizo.Execution.Compiling.Deployment.Database;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using System;
using cd = Velvizo.Execution.Compiling.Deployment;
using e = Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// Implementa el compilador de expresiones de identificador.
	/// </summary>
	internal sealed class SingleIdentifierCompiler
	{
		private readonly ICompileContext _context;
		private readonly SingleIdentifier _identifier;
		private CompiledCursorExpression _compiling;

		/// <summary>
		/// Constructor del compilador.
		/// </summary>
		public SingleIdentifierCompiler(ICompileContext context, SingleIdentifier identifier)
		{
			_context = context;
			_identifier = identifier;
		}

		/// <summary>
		/// Compila la expresión.
		/// </summary>
		public cd.Expressions.ICompiledExpression Compile()
		{
			// TryFindVariable returns true for both local and instance variables; isVariableLocal
			// distinguishes them.
			var local = TryFindVariable(out int variableId, out bool isVariableLocal);

			// Resolution order is local variable, constant, instance variable, cursor field,
			// element property. Locals shadow constants, and constants shadow instance variables.
			if (local && isVariableLocal)
			{
				return new CompiledLocalVariable(variableId);
			}

			if (TryGetConstant(_identifier.Identifier, out var value))
			{
				return new CompiledLiteral(value);
			}

			if (local)
			{
				return new CompiledInstanceVariable(variableId);
			}

			if (TryCompileCursorExpression(out var cursor))
			{
				return cursor;
			}

			if (TryGetElementProperty(_identifier.Identifier, out var element))
			{
				return element;
			}

			// A zero literal stands in for the failed expression so compilation continues after
			// recording the error.
			_context.Errors.Add(_identifier.FirstToken, Resources.IdentifierAsExpressionNotRecognized);

			return new CompiledLiteral(0);
		}

		/// <summary>
		/// Intenta buscar la variable asociada.
		/// </summary>
		private bool TryFindVariable(out int variableId, out bool local)
		{
			// Only function contexts have variables; any other ICompileContext always reports
			// none.
			if (_context is FunctionCompileContext functionContext && functionContext.TryGetVariable(_identifier.Identifier, out variableId, out local))
			{
				return true;
			}

			variableId = 0;
			local = false;

			return false;
		}

		/// <summary>
		/// Intenta leer una constante.
		/// </summary>
		private bool TryGetConstant(string name, out e.Cell value)
		{
			if (cd.Common.Descriptor.TryParse(name, out var descriptor))
			{
				return TryGetConstant(descriptor, out value);
			}

			value = null;

			return false;
		}

		/// <summary>
		/// Intenta leer una constante.
		/// </summary>
		private bool TryGetConstant(cd.Common.Descriptor descriptor, out e.Cell value)
		{
			// With no module name, the lookup goes through the current context rather than the
			// package tables.
			if (string.IsNullOrEmpty(descriptor.ModuleName))
			{
				// La constante debe proceder del módulo actual o de otra línea anterior:

				return _context.TryGetConstantValue(descriptor.Tail, out value);
			}

			// La constante fue explícitamente declarada desde un módulo:

			return TryGetExternalConstant(descriptor, out value);
		}

		/// <summary>
		/// Intenta leer una constante.
		/// </summary>
		private bool TryGetExternalConstant(cd.Common.Descriptor descriptor, out e.Cell value)
		{
			value = null;

			// A missing package name falls back to the current package, so "Module.Name" resolves
			// inside the current package.
			var package = cd.Expressions.CallAddress.FirstNonNull(descriptor.PackageName, _context.CurrentPackageName);
			var module = cd.Expressions.CallAddress.FirstNonNull(descriptor.ModuleName, _context.CurrentModuleName);

			// A missing package, module or constant yields false with no error. The caller reports
			// a generic error later.
			if (_context.System.Packages.TryGetValue(package, out cd.Blocks.CompiledPackage p))
			{
				if (p.Modules.TryGetValue(module, out cd.Blocks.CompiledModule m))
				{
					if (m.Constants.TryGetValue(descriptor.Tail, out value))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Intenta leer una propiedad de elemento HTML.
		/// </summary>
		private bool TryGetElementProperty(string identifier, out cd.Expressions.ICompiledExpression compiled)
		{
			if (_context is FunctionCompileContext functionContext && functionContext.TryGetElementIdentifier(identifier, out var member))
			{
				if (member.IdentifierType == ElementIdentifierType.Text)
				{
					compiled = new CompiledElementText(member.ElementId);

					return true;
				}

				if (member.IdentifierType == ElementIdentifierType.Attribute)
				{
					compiled = new CompiledElementProperty(member.ElementId, member.Attribute);

					return true;
				}
				else if (member.IdentifierType == ElementIdentifierType.ValueKey)
				{
					compiled = new Deployment.Properties.ValueKeyProperty(member.ElementId);

					return true;
				}

				else if (member.Attribute == "rows")
				{
					compiled = new Deployment.Properties.RowsProperty(member.ElementId);

					return true;
				}

				// An element match with no supported attribute reports a specific error, then
				// returns false. Compile then also adds its generic error.
				var message = string.Format(Resources.HtmlAttributeNameNotRecognized1, member.Attribute);
				_context.Errors.Add(_identifier.FirstToken, message);

				compiled = null;

				return false;
			}

			compiled = null;

			return false;
		}

		/// <summary>
		/// Intenta compilar una expresión de cursor.
		/// </summary>
		/// <param name="compiled">Devuleve el cursor compilado.</param>
		private bool TryCompileCursorExpression(out cd.Expressions.ICompiledExpression compiled)
		{
			if (_context is FunctionCompileContext functionContext)
			{
				// "cursor.fk1.fk2.field" splits so that names[0] is the cursor, the middle parts
				// are foreign keys and the last part is the field.
				var names = _identifier.Identifier.Split('.');
				var cursorName = names[0];

				// Once the cursor name matches, this returns true only if MatchCursorExpression
				// yields an expression. A bare cursor name or a bad path therefore falls through
				// to the fallback.
				if (functionContext.TryGetCursor(cursorName, out var cursor))
				{
					compiled = MatchCursorExpression(names, cursor);

					return compiled != null;
				}
			}

			compiled = null;

			return false;
		}

		/// <summary>
		/// Hace coincidir la expresión de cursor.
		/// </summary>
		private CompiledCursorExpression MatchCursorExpression(string[] names, CompiledForeachTable cursor)
		{
			// _compiling is instance state, filled in by RegisterField as the path resolves.
			_compiling = new CompiledCursorExpression();

			// A lone cursor name with no field (length 1) is not a valid cursor expression.
			if (names.Length >= 2 && RegisterField(names, cursor))
			{
				return _compiling;
			}

			return null;
		}

		/// <summary>
		/// Registra un campo de cursor.
		/// </summary>
		private bool RegisterField(string[] names, CompiledForeachTable cursor)
		{
			var currentView = cursor.BaseView;
			// Only segments between the cursor and the field are foreign keys. For "c.a.b.f",
			// steps is 2: positions 1 and 2.
			var steps = names.Length - 2;
			var ok = _context.System.TryGetCompiledTable(cursor.TableId, out var currentTable);

			// Stops at the first failure, so only the first unresolved step reports an error.
			for (var position = 1; ok && position <= steps; position++)
			{
				ok = RegisterForeignKey(names, ref currentView, ref currentTable, position);
			}

			if (ok)
			{
				ok = RegisterField(names, currentView, ok, currentTable);
			}

			return ok;
		}

		/// <summary>
		/// Registra un campo de cursor.
		/// </summary>
		private bool RegisterField(string[] names, cd.Statements.CompiledView currentView, bool ok, CompiledTable currentTable)
		{
			var fieldName = names[names.Length - 1];

			if (currentTable.TryGetField(fieldName, out var field))
			{
				currentView.RequestField(field.Id);

				_compiling.CursorName = names[0];
				_compiling.ColumnName = GetColumnName(currentView, field.Id);
				_compiling.DataType = field.DataType;
			}
			else
			{
				ok = false;
				var message = string.Format(Resources.FieldNamedNotRecognizedOn1, fieldName);
				_context.Errors.Add(_identifier.FirstToken, message);
			}

			return ok;
		}

		/// <summary>
		/// Calcula el nombre de columna del cursor.
		/// </summary>
		private string GetColumnName(cd.Statements.CompiledView currentView, int fieldId)
		{
			// For example, view "V1" and field 7 give "V1_7". InvariantCulture keeps the digits
			// independent of locale.
			return currentView.ViewName + "_" + fieldId.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Registra una clave externa de cursor.
		/// </summary>
		private bool RegisterForeignKey(string[] names, ref cd.Statements.CompiledView currentView, ref CompiledTable currentTable, int position)
		{
			bool ok;
			var foreignName = names[position];

			if (currentTable.TryGetForeignKey(foreignName, out var foreignKey))
			{
				// The child view must be registered before the ForeignKeys lookup below, which
				// indexes it directly.
				currentView.RegisterChildView(foreignKey.ForeignKeyId, foreignKey.ForeignTableId, foreignName);

				// Both currentTable and currentView are advanced, so the next step resolves
				// against the foreign table.
				ok = _context.System.TryGetCompiledTable(foreignKey.ForeignTableId, out currentTable);
				currentView = currentView.ForeignKeys[foreignKey.ForeignKeyId];
			}
			else
			{
				ok = false;
				var message = string.Format(Resources.ForeignKeyNamedNotRecognized1, foreignName);
				_context.Errors.Add(_identifier.FirstToken, message);
			}

			return ok;
		}
	}
}
