/*
 * Supplies compilation with constant lookup by name, a check for identifiers at the current level,
 * error collection, the compiled system and form section, and the identity of the current package
 * and module, given both by name and by numeric id.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.SyntaxTree.Assistance;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Main
{
	public interface ICompileContext
	{
		bool TryGetConstantValue(string name, out Cell value);
		bool IdentifierDefinedInCurrentLevel(string name);
		ReadingErrors Errors { get; }
		CompiledSystem System { get; }
		CompiledFormSection CompileForm { get; }
		string CurrentPackageName { get; }
		long CurrentPackageId { get; }
		string CurrentModuleName { get; }
		long CurrentModuleId { get; }
	}
}
