/*
 * Resolves a form whose identity is only known at run time: the Descriptor expression is evaluated
 * against the execution context, its string result is parsed into a package name and a form name,
 * and the context is asked for the matching compiled module. The async ResolveForm is the shared
 * path, and ResolveFormReference, GetCompiledLink and GetAddressBar each call it and reshape its
 * ResolveFormResult into a module, a link or an address-bar string. LocalPackageName is the only
 * other state and supplies the package for identifiers written in the local form. Descriptor must
 * be set before any of these methods run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Common;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    [System.Serializable]
    internal sealed class
    DynamicComponentDescriptor : IComponentDescriptor
    {
        #region Declarações

        /// <summary>
        /// Expression that must evaluate to a string identifier; it is re-evaluated on every
        /// resolve, so the target can differ between calls.
        /// </summary>
        ICompiledExpression descriptor;

        public ICompiledExpression Descriptor
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => descriptor;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => descriptor = value;
        }

        /// <summary>
        /// Package paired with identifiers that carry the local prefix; if it is never set, such
        /// identifiers are looked up with a null package.
        /// </summary>
        string localPackageName;

        public string LocalPackageName
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => localPackageName;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => localPackageName = value;
        }

        #endregion

        #region [Métodos]

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public async Task<ResolveFormResult>
        ResolveForm(IExecutionContext context)
        {
            // The result is cast to string below, so an expression yielding any other type throws
            // InvalidCastException, while a null result passes the cast and then fails parsing.
            var evaluated = await Descriptor.Execute(context);
            var module = ResolveForm(context, (string)evaluated, out var packageName, out var formName);
            return new ResolveFormResult { Module = module, FormName = formName, PackageName = packageName };
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        CompiledModule
        ResolveForm(IExecutionContext context, string identifier, out string packageName, out string formName)
        {
            if (Parse(identifier, out packageName, out formName))
            {
                if (context.TryGetModule(packageName, formName, out var module))
                    return module;
            }

            // A parse failure and a missing module both end here with the same error quoting the
            // raw identifier, so callers cannot tell a malformed identifier from an unknown form.
            throw new NoLineException(string.Format(Velvizo.Execution.Globalization.Messages.ModuleNotFound, identifier));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public async Task<CompiledModule>
        ResolveFormReference(IExecutionContext context)
        {
            return (await ResolveForm(context)).Module;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool
        Parse(string identifier, out string package, out string form)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                package = null;
                form = null;
                return false;
            }

            // The cross-package prefix is tested first; its two characters are dropped and the
            // remainder must name both package and form, separated by a dot.
            if (identifier.StartsWith(Constants.CrossPackIdentifier))
            {
                return ParseGlobal(identifier.Substring(2), out package, out form);
            }

            // The local prefix is one character long; everything after it becomes the form name.
            if (identifier.StartsWith(Constants.LocalPackIdentifier))
            {
                package = LocalPackageName;
                form = identifier.Substring(1);
                return true;
            }

            package = null;
            form = null;
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static Boolean
        ParseGlobal(string identifier, out string package, out string form)
        {
            // Splits on the first dot only: "Sales.Orders.Edit" gives package "Sales" and form
            // "Orders.Edit", and a leading dot gives an empty package yet still returns true.
            var dotIndex = identifier.IndexOf('.');
            if (dotIndex == -1)
            {
                package = string.Empty;
                form = string.Empty;
                return false;
            }

            package = identifier.Substring(0, dotIndex);
            form = identifier.Substring(dotIndex + 1);

            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public async Task<CompiledLink>
        GetCompiledLink(
            IExecutionContext context,
            List<ICompiledExpression> parameters)
        {
            var target = await ResolveForm(context);

            // Links built here always have AutoDispose set, and they hold the caller's parameter
            // list reference rather than a copy.
            return new CompiledLink
            {
                AutoDispose = true,
                ObjectName = target.FormName,
                OptionalPackageName = target.PackageName,
                TargetObjectId = target.Module.Id,
                Parameters = parameters
            };
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public async Task<string>
        GetAddressBar(IExecutionContext context)
        {
            var evaluated = await Descriptor.Execute(context);
            var identifier = (string)evaluated;

            // Null, empty and the literal "{EMPTY}" return "{EMPTY}" without resolving, so these
            // values trigger no module lookup and no exception.
            if (string.IsNullOrEmpty(identifier) || identifier == "{EMPTY}")
                return "{EMPTY}";

            // ResolveForm evaluates Descriptor again instead of reusing the value read above.
            var target = await ResolveForm(context);
            var output = StaticComponentDescriptor.GetAddressBar(target.PackageName, target.FormName);

            return output;
        }


        #endregion
    }
}
