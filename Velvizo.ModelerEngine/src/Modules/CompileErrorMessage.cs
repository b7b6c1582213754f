/*
 * Holds one compiler error for display: its row, column, the length of the offending token, the
 * text, and the object it belongs to. CopyCompilerMessages fills each field from a parsed module's
 * error list. ToString gives a one-line form, e.g. Row 3, Col 7 and "Unknown name" become "Error
 * at Ln 3, Col 7: Unknown name".
 */
using Velvizo.Execution.Server.Front;
using System.Runtime.CompilerServices;

#nullable enable

namespace Velvizo.ModelerEngine.Modules
{
    public sealed class CompileErrorMessage
    {
        public int Row { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public int Col { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Length of the error token's text; 0 when that text is null or empty.
        /// </summary>
        public int Length { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Starts as null, marked non-null, because the filling code sets it in the object
        /// initializer.
        /// </summary>
        public string ErrorMessage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = null!;
        public long ObjectId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string ObjectName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = null!;
        public string PackageName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = null!;
        public UserObjectType ObjectType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
          => "Error at Ln " + this.Row.ToString() + ", Col " + this.Col.ToString() + ": " + this.ErrorMessage;
    }
}
