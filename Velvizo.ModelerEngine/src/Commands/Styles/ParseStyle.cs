/*
 * Parses CSS source text into a CssStyle tree with id 0, numbering every selector and keeping only
 * the properties the HTML reference recognizes. The parser's error list is handed to Response, and
 * unknown properties add their own messages to it. Success is set to true even when errors are
 * reported.
 */
using System.Collections.Generic;
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Server.Css;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Styles;

namespace Velvizo.ModelerEngine.Commands.Styles
{
	public sealed class ParseStyle : ICommand
	{
	#region Nested Records

		public sealed class RequestRecord
		{
			public string Source { get; set; }
		}

		public sealed class ResponseRecord : IResponse
		{
			public CssStyle Style { get; internal set; }
			public List<string> Errors { get; internal set; }
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
		}

	#endregion

	#region Fields

		private RequestRecord _request;
		private readonly ResponseRecord _response;
		private readonly HtmlReference _reference;
		private int _serial;

	#endregion

	#region Construction

		internal ParseStyle()
		{
			_response = new ResponseRecord();
			_reference = new HtmlReference();
		}

		#endregion

		/// <summary>
		/// Must be assigned before Execute runs, because the constructor leaves it null.
		/// </summary>
		public RequestRecord Request { get { return _request; } set { _request = value; } }

		public ResponseRecord Response { get { return _response; } }

		public IResponse GetResponse()
		{
			return Response;
		}

	#region Methods

		public void Execute()
		{
			// Reset so that selector ids start at 1 on each run.
			_serial = 0;

			CssParser parser = new CssParser(Request.Source);
			CssParserResult result = parser.Parse();

			// Response shares this list, so errors that CollectProperty adds later join the
			// parser's own messages.
			Response.Errors = result.Errors;

			Response.Style = ProcessNodes(result);
			Response.Success = true;
		}

		private CssStyle ProcessNodes(CssParserResult result)
		{
			CssStyle style = new CssStyle(0);
			CollectBranch(style, result.Root);
			return style;
		}

		private void CollectSelector(CssSelector selector, CssNode node)
		{
			foreach (KeyValuePair<string, string> property in node.Properties)
			{
				CollectProperty(selector, property.Key, property.Value);
			}
			CollectBranch(selector, node);
		}

		/// <summary>
		/// Numbers children depth first: each child gets the next serial before its descendants do,
		/// so a root with A (which has child A1) and B gives A=1, A1=2, B=3. A selector is added to
		/// its container only after its own subtree has been collected.
		/// </summary>
		private void CollectBranch(ISelectorContainer container, CssNode node)
		{
			foreach (CssNode branch in node.Children)
			{
				_serial++;
				CssSelector selector = new CssSelector(_serial, branch.Selector);
				CollectSelector(selector, branch);
				container.Selectors.Add(selector);
			}
		}

		private void CollectProperty(CssSelector selector, string key, string value)
		{
			CssProperty property = default(CssProperty);
			// The key is normalized through the reference before the lookup, but the error message
			// shows the key as it was written.
			if (HtmlReference.TryGetCssProperty(_reference.GetCssNormalizedName(key), out property))
			{ //It is a known directive
				selector.Values.Add(property, value);
			}
			else
			{ //Unknown directive.
				string error = string.Format("Property '{0}' cannot be applied.", key);
				Response.Errors.Add(error);
			}
		}

	#endregion
	}
}
