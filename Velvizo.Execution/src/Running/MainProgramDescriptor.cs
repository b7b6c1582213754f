/*
 * Holds, as plain settable strings, the package, module and main procedure names that identify a
 * program's entry point.
 */
using Velvizo.Execution.Compiling;
using Velvizo.Execution.Compiling.Deployment;
using Velvizo.Execution.Compiling.Deployment.Blocks;
	
namespace Velvizo.Execution.Running
	{
	internal sealed class MainProgramDescriptor
		{
		public string PackageName {get; set;}
		public string ModuleName {get; set;}
		public string MainProcedureName {get; set;}
		}
	}
