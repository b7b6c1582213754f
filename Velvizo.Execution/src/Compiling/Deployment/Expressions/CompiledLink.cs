/*
 * Evaluates to a navigation address string for another object. With no parameters the result is
 * only the package and object header. With parameters, each parameter expression is evaluated into
 * a parameter bag created for TargetObjectId. The bag's key is then put into a query string, along
 * with the current root document's id and its escaped main form address.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
	[Serializable]
	sealed class CompiledLink : ICompiledExpression
	{
		public long TargetObjectId { get; set; }

		public string OptionalPackageName { get; set; }

		public string ObjectName { get; set; }

		public List<ICompiledExpression> Parameters { get; set; } = new List<ICompiledExpression>();

		public bool AutoDispose { get; set; }

		public async Task<Cell> Execute(IExecutionContext context)
		{
			if (Parameters.Count > 0)
			{
				// The bag has to be filled before the address is built, because the address
				// carries only the bag's key and not the values.
				string paramBagKey = await PassParameterValues(context);

				return BuildRedirectAddress(context, paramBagKey);
			}

			// With no parameters, no bag is created and the document controller is never read, so
			// the address has no query string.
			return BuildRedirectAddress();
		}

		async Task<string> PassParameterValues(IExecutionContext context)
		{
			ParameterBag bag = context.CreateParameterBag(TargetObjectId);

			bag.AutoDispose = AutoDispose;

			// Values are evaluated and added one at a time in list order, each awaited before the
			// next starts.
			foreach (ICompiledExpression compiledParam in Parameters)
				bag.Add(await compiledParam.Execute(context));

			return bag.Key;
		}

		string BuildRedirectAddress(IExecutionContext context, string paramBagKey)
		{
			VirtualDocument currentRootDoc = context.GetDocumentController().RootDocument;

			string currentDocId = currentRootDoc.Id;

			string mainFormAddr = currentRootDoc.MainFormAddress;

			var sb = new StringBuilder();

			sb.Append(RedirectHeader(OptionalPackageName, ObjectName));

			// The address always has srcdoc, params and main, even when main is empty; for example
			// "Orders?srcdoc=d1&params=k2&main=".
			sb.Append("?srcdoc=");
			sb.Append(currentDocId);

			sb.Append("&params=");
			sb.Append(paramBagKey);

			sb.Append("&main=");
			sb.Append(GetMainFormSegment(mainFormAddr));

			return sb.ToString();
		}

		string BuildRedirectAddress() => RedirectHeader(OptionalPackageName, ObjectName);

		internal static string RedirectHeader(string packageName, string objectName)
		{
			// Without a package name the object name alone is the address; with one it becomes
			// "/Pkg/Obj".
			if (String.IsNullOrEmpty(packageName))
				return objectName;

			return "/" + packageName + "/" + objectName;
		}

		internal static string GetMainFormSegment(string mainForm)
		{
			// A null, empty or whitespace-only main form gives an empty segment. Any other value
			// is escaped, so "a b/c" becomes "a%20b%2Fc".
			if (String.IsNullOrWhiteSpace(mainForm))
				return "";

			return Uri.EscapeDataString(mainForm);
		}
	}
}
