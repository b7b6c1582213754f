/*
 * Compiled expression nodes and call-target resolution for an interpreted language runtime.
 * CallAddress ties a parsed function descriptor to a compiled function. At compile time
 * TryGetAddress looks the function up by package and module name, falling back to the current
 * package and module when the descriptor leaves them out. At run time Resolve can repeat the
 * lookup by id once the cached function has been lost through serialization. The expression
 * classes implement the asynchronous ICompiledExpression.Execute and hand back an Operation.Cell.
 */
namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    using System;
    using Common;
    using Running;
    using Blocks;
    using Main;
    using Operation = Velvizo.Extensibility.Operation;
    [Serializable]
    internal sealed class CallAddress
    {
        /// <summary>
        /// Leaves the cached function empty, so the first Resolve call performs the full package,
        /// module and function lookup.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CallAddress(Descriptor descriptor, long parentModuleId, long parentPackageId)
        {
            Descriptor = descriptor;
            ParentModuleId = parentModuleId;
            ParentPackageId = parentPackageId;
            _function = null;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Resolve(IExecutionContext context)
        {
            // The lookup runs only while nothing is cached, so repeated Resolve calls cost nothing
            // after the first success. The field is not serialized, so a deserialized address
            // comes back null here and resolves again.
            if (_function == null)
            {
                // The package id must be found first because the module lookup is keyed by package
                // id.
                long packageId = GetPackageId(context);
                CompiledModule module = GetModule(context, packageId);
                _function = ResolveFunction(module);
            }
        }
        /// <summary>
        /// Excluded from serialization; Function reads null after deserialization until Resolve has
        /// run.
        /// </summary>
        [NonSerialized]
        private CompiledFunction _function;
        public Descriptor Descriptor
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set;
        }
        public long ParentModuleId
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set;
        }
        public long ParentPackageId
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set;
        }
        /// <summary>
        /// Set only by GetAddress: true when the target is not public and the descriptor names its
        /// module explicitly. A non-public function named with an explicit module gives true; the
        /// same call with no module name gives false.
        /// </summary>
        public bool PrivateCall
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Returns null until Resolve or GetAddress has filled the cache.
        /// </summary>
        public CompiledFunction Function
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _function;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private long GetPackageId(IExecutionContext context)
        {
            // An empty package name means the caller's own package, taken by id rather than by
            // name, unlike the compile-time path in GetAddress.
            if (string.IsNullOrEmpty(Descriptor.PackageName))
                return ParentPackageId;
            return context.GetPackage(Descriptor.PackageName);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private CompiledModule GetModule(IExecutionContext context, long packageId)
        {
            // An empty module name falls back to the caller's module id; otherwise the module is
            // looked up by name within the chosen package.
            if (string.IsNullOrEmpty(Descriptor.ModuleName))
                return context.GetModule(packageId, ParentModuleId);
            return context.GetModule(packageId, Descriptor.ModuleName);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private CompiledFunction ResolveFunction(CompiledModule module)
        {
            // Functions are keyed by the descriptor's Tail. A missing entry raises NoLineException
            // carrying the descriptor text, unlike the compile-time lookup, which returns null.
            if (module.Functions.TryGetValue(Descriptor.Tail, out CompiledFunction result))
                return result;
            throw new NoLineException("Call to a not defined function: " + Descriptor.ToString());
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining) ]
        public static bool TryGetAddress(string identifier, ICompileContext context, out CallAddress address)
        {
            // Returns false with a null address in two cases: the identifier does not parse, or it
            // parses but no matching package, module or function exists.
            if (Descriptor.TryParse(identifier, out Descriptor descriptor))
            {
                address = CallAddress.GetAddress(descriptor, context);
                return address != null;
            }
            address = null;
            return false;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining) ]
        public static string FirstNonNull(string option1, string option2)
        {
            // Treats an empty string the same as null. It returns option2 unchanged even when that
            // is also null or empty.
            if (string.IsNullOrEmpty(option1))
                return option2;
            return option1;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining) ]
        private static CallAddress GetAddress(Descriptor descriptor, ICompileContext context)
        {
            // For example, a descriptor with no package name but module name "M" resolves against
            // the current package and module "M"; with neither name, both come from the current
            // context.
            string effectivePackageName = FirstNonNull(descriptor.PackageName, context.CurrentPackageName);
            string effectiveModuleName = FirstNonNull(descriptor.ModuleName, context.CurrentModuleName);
            // A miss at any of the three levels falls through to return null rather than throwing.
            if (context.System.Packages.TryGetValue(effectivePackageName, out CompiledPackage package))
            {
                if (package.Modules.TryGetValue(effectiveModuleName, out CompiledModule module))
                {
                    if (module.Functions.TryGetValue(descriptor.Tail, out CompiledFunction function))
                        return new CallAddress(descriptor,context.CurrentModuleId ,context.CurrentPackageId)
                        {
                            _function = function,
                            PrivateCall = !function.Public && !string.IsNullOrEmpty(descriptor.ModuleName)
                        };
                }
            }
            return null;
        }
    }
    [Serializable]
    internal sealed class CompiledAnd : ICompiledExpression
    {
        private ICompiledExpression _LeftSide;
        private ICompiledExpression _RightSide;
        public ICompiledExpression LeftSide
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._LeftSide;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._LeftSide = value;
            }
        }

        public ICompiledExpression RightSide
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._RightSide;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._RightSide = value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public async System.Threading.Tasks.Task<Operation.Cell> Execute(IExecutionContext context)
        {
            // The && short-circuits: the right side is not executed, and its side effects do not
            // happen, when the left side is false. The result is boxed as bool? and then converted
            // to a Cell.
            return (Operation.Cell)(bool?)((bool)await LeftSide.Execute(context) && (bool)await RightSide.Execute(context));
        }
    }
    [Serializable]
    internal sealed class CompiledArrayCall : ICompiledExpression
    {
        private CompiledArrayDescriptor _Descriptor;
        public CompiledArrayDescriptor Descriptor
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._Descriptor;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._Descriptor = value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public async System.Threading.Tasks.Task<Operation.Cell> Execute(IExecutionContext context)
        {
            // With no subscripts the expression is a plain variable read by id, and the Local flag
            // chooses the scope. Otherwise the element lookup is delegated to the descriptor's
            // GetArrayValue.
            if (this.Descriptor.Subscripts.Count == 0)
                return context.GetVariableValue(this.Descriptor.VariableId, this.Descriptor.Local);
            return await this.Descriptor.GetArrayValue(context);
        }
    }
    [Serializable]
    internal sealed class CompiledConcatenation : ICompiledExpression
    {
        private ICompiledExpression _LeftSide;
        private ICompiledExpression _RightSide;
        public ICompiledExpression LeftSide
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._LeftSide;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._LeftSide = value;
            }
        }

        public ICompiledExpression RightSide
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._RightSide;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._RightSide = value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CompiledConcatenation(ICompiledExpression left, ICompiledExpression right)
        {
            this.LeftSide = left;
            this.RightSide = right;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public async System.Threading.Tasks.Task<Operation.Cell> Execute(IExecutionContext context)
        {
            // The operands are awaited one after the other, left first, so any side effects of the
            // left side happen before the right side is evaluated.
            Operation.Cell left = await this.LeftSide.Execute(context);
            Operation.Cell right = await this.RightSide.Execute(context);
            // Each operand goes through GetString, so a null cell adds nothing: concatenating null
            // with "ab" gives "ab".
            return (Operation.Cell)string.Concat(GetString(left), GetString(right));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetString(Operation.Cell value)
        {
            // Only a null cell is mapped to an empty string here; any other cell goes through the
            // Cell-to-string conversion.
            if (value is null)
                return "";
            return (string)value;
        }
    }
    [Serializable]
    public sealed class CompiledCursorExpression : ICompiledExpression
    {
        private string _CursorName;
        private string _ColumnName;
        private Operation.DBDataTypes _DataType;
        public string CursorName
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._CursorName;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._CursorName = value;
            }
        }

        public string ColumnName
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._ColumnName;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._ColumnName = value;
            }
        }

        public Operation.DBDataTypes DataType
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._DataType;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._DataType = value;
            }
        }

        /// <summary>
        /// Does its work synchronously and returns an already completed task, so no awaiting
        /// happens inside.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Threading.Tasks.Task<Operation.Cell> Execute(IExecutionContext context)
        {
            // The cursor is fetched by name and the column ordinal is looked up on every
            // execution; nothing is cached between calls.
            Velvizo.Database.Interfaces.ICursor cursor = context.GetCursor(this.CursorName);
            int ordinal = cursor.GetValueOrdinal(this.ColumnName);
            // The column value is read as the declared DataType, not as the cursor column's own
            // type.
            Operation.Cell value = cursor.Value(ordinal, this.DataType);
            return System.Threading.Tasks.Task.FromResult(value);
        }
    }
}
