/*
 * Statement that makes a web call described by one tree-array variable and writes the outcome into
 * another. Execute reads the Address, Method, Content and ContentType entries of the request array
 * into WebCaller parameters. It then awaits Post and copies success, status code, content and any
 * error text into the result array.
 */
namespace Velvizo.Execution.Compiling.Deployment.Library
{
	using Velvizo.Execution.Compiling.Deployment.Common;
	using Velvizo.Execution.Compiling.Deployment.Interop;
	using Velvizo.Execution.Compiling.Deployment.Statements;
	using Velvizo.Execution.Running;
	using Velvizo.Extensibility.Interfaces;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;

	[System.Serializable]
	internal sealed class WebCall : ICompiledStatement
	{
		private VariableReference Request_;
		public VariableReference Request { [MethodImpl(MethodImplOptions.NoInlining)] get { return Request_; } [MethodImpl(MethodImplOptions.NoInlining)] set { Request_ = value; } }
		private VariableReference Result_;
		public VariableReference Result { [MethodImpl(MethodImplOptions.NoInlining)] get { return Result_; } [MethodImpl(MethodImplOptions.NoInlining)] set { Result_ = value; } }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			ITreeArray request = Request.GetArray(context);
			// Both variables are resolved before the call, so a failure to resolve either one
			// stops execution before Post is reached.
			ITreeArray result = Result.GetArray(context);
			WebCaller.Parameters webCallParameters = CreateWebCallParameters(request);
			WebCaller webCaller = new WebCaller(webCallParameters);
			WebCaller.Result webCallResult = await webCaller.Post();
			CopyResults(result, webCallResult);
			return StatementExecutionResult.None;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static WebCaller.Parameters CreateWebCallParameters(ITreeArray request)
		{
			string address = (string)request.GetValue(Literal.@Address);
			string method = (string)request.GetValue(Literal.@Method);
			string content = (string)request.GetValue(Literal.@Content);
			string contentType = (string)request.GetValue(Literal.@ContentType);
			WebCaller.Parameters result = new WebCaller.Parameters { Address = address, Content = content };
			// Method and ContentType are assigned only when non-empty, so a missing or blank entry
			// keeps the Parameters default. Address and Content are copied as they are, even when
			// null.
			if (!string.IsNullOrEmpty(method)) result.Method = method;
			if (!string.IsNullOrEmpty(contentType)) result.ContentType = contentType;
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void CopyResults(ITreeArray result, WebCaller.Result output)
		{
			result.AddChildWithValue(Literal.@Success, output.Success);
			// StatusCode is nullable and is added, converted to int, only when it has a value.
			if (output.StatusCode.HasValue) result.AddChildWithValue(Literal.@StatusCode, (int)output.StatusCode.Value);
			result.AddChildWithValue(Literal.@Content, output.Content);
			// Error text is stored under the ExceptionMessage key, and only when it is non-empty.
			if (!string.IsNullOrEmpty(output.ErrorMessage)) result.AddChildWithValue(Literal.@ExceptionMessage, output.ErrorMessage);
		}
	}
}
