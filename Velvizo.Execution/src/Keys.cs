namespace Velvizo.Execution
{
	/// <summary>
	/// The library prefixes ($Core.x, $Text.x, ...).
	/// </summary>
	internal static class ModuleName
	{
		public const string Core = "Core";
		public const string Import = "Import";
		public const string Job = "Job";
		public const string Queue = "Queue";
		public const string Text = "Text";
	}

	/// <summary>
	/// The keys of the request and result arrays of $webcall.
	/// </summary>
	internal static class Literal
	{
		public const string Address = "address";
		public const string Method = "method";
		public const string Content = "content";
		public const string ContentType = "contentType";
		public const string Success = "success";
		public const string StatusCode = "statusCode";
		public const string ExceptionMessage = "exceptionMessage";
	}

	/// <summary>
	/// Component markup: the tag a component body becomes, the address of a component's style
	/// (prefix + package + blob + style + suffix) and the attribute marking a loaded style.
	/// </summary>
	internal static class HtmlConstants
	{
		public const string SpanTag = "span";
		public const string JsPrefix = "/";
		public const string JsBlob = "/";
		public const string JsSuffix = "?x=embedded";
		public const string StyleId = "data-style-";
	}

	/// <summary>
	/// The scope names $protect and $unprotect accept.
	/// </summary>
	internal static class ScopeNames
	{
		public const string User = "USER";
		public const string Machine = "MACHINE";
	}

	internal static class StringReference
	{
		public const string Value = "VALUE";
	}

	/// <summary>
	/// Eid marks a posted element id that carries a child prefix: Eid + prefix + "_" + id.
	/// </summary>
	internal static class ServerConstants
	{
		public const string Eid = "_";
	}

	internal static class PagingService
	{
		public const string ApplicationJson = "application/json; charset=utf-8";
	}
}
