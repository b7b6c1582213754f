/*
 * Evaluates a typed-password expression and a stored-hash expression, casts both results to
 * strings, and returns the value of Crypt.CheckPassword on them as a Cell.
 */
namespace Velvizo.Execution.Compiling.Deployment.Library
{
	using Velvizo.Execution.Compiling.Deployment.Common;
	using Velvizo.Execution.Compiling.Deployment.Expressions;
	using Velvizo.Execution.Persistence;
	using Velvizo.Execution.Running;
	using Velvizo.Extensibility.Operation;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;

	[System.Serializable]
	internal sealed class UtilVerifyPassword : ICompiledExpression
	{
		private ICompiledExpression TypedPassword_;
		public ICompiledExpression TypedPassword { [MethodImpl(MethodImplOptions.NoInlining)] get { return TypedPassword_; } [MethodImpl(MethodImplOptions.NoInlining)] set { TypedPassword_ = value; } }
		private ICompiledExpression StoredHash_;
		public ICompiledExpression StoredHash { [MethodImpl(MethodImplOptions.NoInlining)] get { return StoredHash_; } [MethodImpl(MethodImplOptions.NoInlining)] set { StoredHash_ = value; } }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			// The two operands run strictly in order, each awaited before the next starts, so any
			// side effects of the password expression finish before the hash expression runs.
			string x = (string)await TypedPassword.Execute(context);
			string y = (string)await StoredHash.Execute(context);
			return Crypt.CheckPassword(x, y);
		}
	}
}
