/*
 * Describes a call target fixed at compile time by package and form id and name. Resolving the
 * module looks it up in the execution context by the two ids. Building a link combines the names
 * and form id with the caller's parameters. The address bar is formed from the names alone. All
 * results are already known, so each async member returns a completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods {
[Serializable]
internal sealed class StaticComponentDescriptor : IComponentDescriptor {
	public long CalledPackageId { get; set; }
	public long CalledFormId { get; set; }
	public string CalledPackageName { get; set; }
	public string CalledFormName { get; set; }
	public StaticComponentDescriptor(
		long packageId,
		long formId,
		string packageName,
		string formName
	) {
		this.CalledPackageId = packageId;
		this.CalledFormId = formId;
		this.CalledPackageName = packageName;
		this.CalledFormName = formName;
	}
	public Task<CompiledModule> ResolveFormReference(IExecutionContext context) => Task.FromResult(context.GetModule(this.CalledPackageId, this.CalledFormId));
	public Task<CompiledLink> GetCompiledLink(IExecutionContext context, List<ICompiledExpression> parameters) => Task.FromResult(new CompiledLink() { AutoDispose = true, ObjectName = this.CalledFormName, OptionalPackageName = this.CalledPackageName, TargetObjectId = this.CalledFormId, Parameters = parameters });
	public Task<string> GetAddressBar(IExecutionContext context) => Task.FromResult(GetAddressBar(this.CalledPackageName, this.CalledFormName));

	/// <summary>
	/// Joins the names as a path with no escaping, e.g. package "Sales" and form "Orders" give
	/// "/Sales/Orders".
	/// </summary>
	internal static string GetAddressBar(string packageName, string formName) {
		return "/" + packageName + "/" + formName;
	}
}
}
