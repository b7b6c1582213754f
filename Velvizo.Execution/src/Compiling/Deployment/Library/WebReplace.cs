/*
 * A statement that either redirects or replaces a nested component, then returns Return. When the
 * controller's current child is 0, it builds a compiled link from the component and parameters and
 * stores its result as the redirect address. Otherwise it discards the current child's document
 * tree and loads the component into the parent element that hosted it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class WebReplace
		: ICompiledStatement
	{
		private IComponentDescriptor _component;
		private List<ICompiledExpression> _parameters;

		public IComponentDescriptor Component
		{
			get
			{
				return _component;
			}
			set
			{
				_component = value;
			}
		}

		public List<ICompiledExpression> Parameters
		{
			get
			{
				return _parameters;
			}
			set
			{
				_parameters = value;
			}
		}

		public async Task<StatementExecutionResult> Execute
			(IExecutionContext context)
		{
			context.VerifyHasDocument("REDIRECT");
			if (context.GetDocumentController().CurrentChild == 0)
				await Navigate(context);
			else
				await Replace(context);
			return StatementExecutionResult.Return;
		}

		private async Task Navigate(IExecutionContext context)
		{
			var link = await _component.GetCompiledLink(context, _parameters);
			context.RedirectAddress = (string)(await link.Execute(context));
		}

		private async Task Replace(IExecutionContext context)
		{
			var controller = context.GetDocumentController();
			// These ids are copied out of the child document before its tree is discarded below.
			var prefix = controller.CurrentChild;
			var document = controller.Document;
			var parent = document.ParentDocumentId;
			var targetId = document.ParentElementId;
			var targetElementCore = document.ParentTargetId;
			// Descarta o documento até o anterior.
			controller.SetCurrentChild(parent);
            controller.DiscardDocumentTree(prefix);
            // Executa o carregamento do componente no documento pai.
            var module = await _component.ResolveFormReference(context);
			// The load targets the parent element and its target id, using the module resolved
			// from the component.
			await new ComponentLoadRunner
				(context,
					targetElementCore,
					targetId,
					module,
					_parameters).RunLoad();
		}
	}
}
