/*
 * Builds a cookie from compiled expressions and writes it to the response through a CookieWriter.
 * Name and value always run. Path, expiration and the secure flag run only when their expression
 * is set; otherwise the Cookie defaults remain. Every cookie built here is HttpOnly.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Front;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class WebSetCookie :
		ICompiledStatement
	{
		public ICompiledExpression Name { get; set; }
		public ICompiledExpression Value { get; set; }
		public ICompiledExpression OptionalPath { get; set; }
		public ICompiledExpression OptionalExpiration { get; set; }
		public ICompiledExpression OptionalSecure { get; set; }

		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			Cookie cookie = await this.BuildCookie(context);
			new CookieWriter(context.GetResponse()).Write(cookie);
			return StatementExecutionResult.None;
		}

		internal async Task<System.Net.Cookie> BuildCookie(IExecutionContext context)
		{
			// Each result is converted with an explicit cast to the type the property needs. Name
			// runs before Value, and both run before any optional part.
			string name = (string)await this.Name.Execute(context);
			string value = (string)await this.Value.Execute(context);
			Cookie cookie = new Cookie(name, value);
			cookie.HttpOnly = true;
			if (this.OptionalPath != null)
				cookie.Path = (string)await this.OptionalPath.Execute(context);
			if (this.OptionalExpiration != null)
				cookie.Expires = (DateTime)await this.OptionalExpiration.Execute(context);
			if (this.OptionalSecure != null)
				cookie.Secure = (bool)await this.OptionalSecure.Execute(context);
			return cookie;
		}
	}
}
