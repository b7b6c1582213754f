using Velvizo.Execution.Compiling.Deployment.Database;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Compiling.Compilers
{
	internal sealed class FieldValuesCompiler
	{
		#region construction

		public FieldValuesCompiler(FunctionCompileContext context, FieldValues values)
		{
			_context = context;
			_values = values;
		}
		#endregion
		#region interface

		/// <summary>
		/// Compile the specified field values for the specified table. Report duplicate fields or non-existant columns and 
		/// and auto number fields as errors.
		/// Columns for which there are no field expressions will receive default values at execution time.
		/// </summary>
		/// <param name="tableId">The id of the table to operate on.</param>
		/// <param name="cursorName">Name of the cursor.</param>
		/// <param name="compiling">The resulting compiled expressions for each column to insert.</param>
		public bool Compile(long tableId, string cursorName, out CompiledFieldValues compiling)
		{
			CompiledTable table = _context.System.GetTable(tableId);
			compiling = new CompiledFieldValues();
			bool error = false;
			// Field names must carry the cursor prefix, for example cursor "c" gives the match
			// "c.".
			string match = cursorName + ".";
			foreach(FieldAssignmentValue val in _values.Values)
			{
				string fieldName = GetFieldName(val, match);
				if(table.TryGetField(fieldName, out CompiledField field))
				{
					if(field.Autonumber)
					{
						_context.Errors.Add(val.FirstToken, $"Values may not be assigned to auto-number fields");
						error = true;
					}
					else if(compiling.FieldValues.ContainsKey(field.Id))
					{
						string message = $"Duplicate value for field '{fieldName}'";
						_context.Errors.Add(val.FirstToken, message);
					}
					else
						compiling.FieldValues.Add(field.Id, val.Value.CompileExpression(_context));
				}
				else
				{
					_context.Errors.Add(val.FirstToken, $"Syntax error - expected field name");
					error = true;
				}
			}
			return !error;
		}

		private string GetFieldName(FieldAssignmentValue value, string match)
		{
			string text = value.FieldName;
			// Without the prefix an error is recorded and the whole text is looked up as the field
			// name, which may still match.
			if(text.StartsWith(match))
				return text.Substring(match.Length);
			_context.Errors.Add(value.FirstToken, $"Syntax error - expected field name");
			return text;
		}
		#endregion
		#region fields
		private readonly FunctionCompileContext _context;
		private readonly FieldValues _values;
		#endregion
	}
}
