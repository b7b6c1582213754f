/*
 * Compiled statements that log an error message, abort execution with a panic, or load a plugin
 * and run it on an array. Each Execute awaits its expression properties against the given context,
 * so those properties must be set first. Plugin running is split out as a static helper that
 * chooses whether the plugin is disposed after its run.
 */
using System;
using System.Threading.Tasks;

using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Running;
using Velvizo.Execution.Services;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class UtilLogError : ICompiledStatement
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UtilLogError()
		{
			Activation.Trace();
		}

	  	public ICompiledExpression Text { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      	[MethodImpl(MethodImplOptions.NoInlining)]
      	public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			// The evaluated value is cast to string, so a non-string result throws
			// InvalidCastException before anything is logged.
			ErrorLogger.Log((string)await Text.Execute(context));
			return StatementExecutionResult.None;
		}
 	}

	[Serializable]
	internal sealed class UtilPanic : ICompiledStatement
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UtilPanic()
		{
			Activation.Trace();
		}

	  	public ICompiledExpression Text { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      	[MethodImpl(MethodImplOptions.NoInlining)]
      	public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			// Execute never completes normally: the evaluated text becomes the message of a
			// PanicException that propagates to the caller.
			throw new PanicException((string)await Text.Execute(context));
		}
	}
	
	[Serializable]
	internal sealed class UtilPlugin : ICompiledStatement
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UtilPlugin()
		{
			Activation.Trace();
		}

	  	public ICompiledExpression AssemblyName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
	  	public ICompiledExpression ClassName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
	  	public VariableReference Array { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      	[MethodImpl(MethodImplOptions.NoInlining)]
      	public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			// Evaluation order is fixed: assembly name, then class name, then the array, so side
			// effects in these expressions happen in that sequence.
			string assemblyName = (string)await AssemblyName.Execute(context);
			string className = (string)await ClassName.Execute(context);
			ITreeArray array = Array.GetArray(context);

			IExecutionPlugin plugin = PluginManager.LoadPlugin(assemblyName, className);

			RunPlugin(plugin, array);

			return StatementExecutionResult.None;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RunPlugin(IExecutionPlugin plugin, ITreeArray array)
		{
			// A disposable plugin with KeepCacheCopy set takes the non-disposing path and is left
			// undisposed after Run.
			if (plugin is IDisposable && ! plugin.KeepCacheCopy)
				{ RunDisposablePlugin(plugin, array); return; }
			RunNonDisposablePlugin(plugin, array);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void RunDisposablePlugin(IExecutionPlugin plugin, ITreeArray array)
		{
			// The using block disposes the plugin even when Run throws.
			using (var _ = (IDisposable) plugin) 
				plugin.Run(array);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void RunNonDisposablePlugin(IExecutionPlugin plugin, ITreeArray array) 
			=> plugin.Run(array);
	}
}
