/*
 * Compiles a call that names one table field into a literal holding that field's maximum length.
 * The single parameter must be an identifier that parses as a descriptor; FindField resolves it
 * through package, table id and field. A wrong parameter count and a failed lookup are reported
 * separately, so both can appear for one call.
 */
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Database;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Compilers
{
	internal sealed class FieldLengthCompiler
	{
		#region construction
		public FieldLengthCompiler(ICompileContext context, FunctionCall call)
		{
			_context = context;
			_call = call;
		}
		#endregion
		#region interface
		public ICompiledExpression Compile()
		{
			// The success flag is ignored here; after a failure the literal wraps the null value.
			CompileLiteral(out Cell value);
			return new CompiledLiteral(value);
		}

		public bool CompileLiteral(out Cell value)
		{
			bool failed = false;
			value = null;
			if(_call.Parameters.Count != 1) {
				 _context.Errors.AddParameterCountMismatch(_call.FirstToken, 1, _call.Parameters.Count);
				 failed = true;
			}
			// With two parameters and a valid first one, the length is still found, but the count
			// error makes the method return false.
			if(_call.Parameters.Count >= 1 && _call.Parameters[0] is SingleIdentifier identifier &&
				Descriptor.TryParse(identifier.Identifier, out Descriptor descriptor) &&
				FindField(descriptor, out int length)) value = length;
			else
			{
				failed = true;
				IToken token = GetFirstToken();
				_context.Errors.Add(token, "Syntax error - expected field name");
			}
			return !failed;
		}
		#endregion
		#region implementation

		/// <summary>
		/// Points the error at the first argument when there is one, otherwise at the call itself.
		/// </summary>
		private IToken GetFirstToken()
		{
			if(_call.Parameters.Count > 0)
				 return _call.Parameters[0].FirstToken;
			else return _call.FirstToken;
		}

		private bool FindField(Descriptor descriptor, out int maxLen)
		{
			// The descriptor's package is set from the current package before the lookup.
			descriptor.SetDefaultPackage(_context.CurrentPackageName);
			if(_context.System.Packages.TryGetValue(descriptor.PackageName, out CompiledPackage package) &&
				package.TryGetTableId(descriptor.ModuleName, out long tableId) && 
				_context.System.GetTable(tableId).TryGetField(descriptor.Tail, out CompiledField field))
			{
				maxLen = field.MaxLen;
				return true;
			}
			// Any missing package, table or field gives 0 and false.
			maxLen = 0;
			return false;
		}
		#endregion
		#region private

		private readonly ICompileContext _context;
		private readonly FunctionCall _call;
		#endregion
	}
}
