/*
 * Builds an HTML preview of a form, styled with every style linked to the form plus the style
 * being edited, using the unsaved CSS from the request for that style. Execute opens one solution
 * connection and reads the form body. It then collects the form's style ids, turns each one into
 * an escaped style block, and wraps the body and styles into a full page that it stores in
 * Response. BuildHead runs the same style steps but returns only the inner head markup.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Css;
using Velvizo.ModelerEngine.Forms;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Styles;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Styles
{
	public sealed class LoadStylePreview : ICommand
	{
	#region Nested Records

		public sealed class RequestRecord
		{
			public long FormId { get; set; }
			public long StyleId { get; set; }
			/// <summary>
			/// CSS text used instead of the stored version of StyleId. Null or empty text gives an
			/// empty style block.
			/// </summary>
			public string StyleCSS { get; set; }
			/// <summary>
			/// Written HTML-encoded into the base href, so relative links in the page resolve
			/// against it.
			/// </summary>
			public string BaseURL { get; set; }
		}

		public sealed class ResponseRecord : IResponse
		{
			public string Html { get; set; }
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
		}

	#endregion

	#region Fields

		private readonly RequestRecord _request;
		private readonly ResponseRecord _response;
		private readonly Service _service;

	#endregion

	#region Properties

		public RequestRecord Request { get { return _request; } }

		public ResponseRecord Response { get { return _response; } }

	#endregion

	#region Construction

		internal LoadStylePreview(Service service)
		{
			_request = new RequestRecord();
			_response = new ResponseRecord();
			_service = service;
		}

	#endregion

	#region Methods

		/// <summary>
		/// Success is set only after every step finishes; if a read throws, Success keeps its
		/// default false.
		/// </summary>
		public void Execute()
		{
			using (var c = _service.OpenSolution())
			{
				string body = LoadBody(c);
				List<long> styles = LoadStyles(c);
				string css = LoadStylesCSS(c, styles);

				Response.Html = BuildHtml(css, body);
				Response.Success = true;
			}
		}

		/// <summary>
		/// Opens its own connection and builds the same style blocks as Execute, but returns only
		/// the head's inner markup, without the body or the page wrapper.
		/// </summary>
		public string BuildHead()
		{
			using (var c = _service.OpenSolution())
			{
				List<long> styles = LoadStyles(c);
				string css = LoadStylesCSS(c, styles);
				return BuildHead(css);
			}
		}

		public IResponse GetResponse()
		{
			return Response;
		}

		private string LoadBody(IConnection db)
		{
			return FormRecord.LoadFromSolution(db, Request.FormId).BodyOuterHtml;
		}

		/// <summary>
		/// Returns the style ids linked to the form in cursor order, then appends the requested
		/// style if it was not among them, so the edited style always reaches the preview. For
		/// example, linked styles 5 and 7 with StyleId 9 give [5, 7, 9], and with StyleId 7 they
		/// give [5, 7].
		/// </summary>
		private List<long> LoadStyles(IConnection db)
		{
			bool alreadyFound = false;

			List<long> list = new List<long>();
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.FormStyle);
			long styleId = 0L;

			using (var x = db.CreateCursor(tableId, 0, 0))
			{
				x.Specs.AddField(3);
				x.Specs.AddEqualCondition(1, Request.FormId);
				x.Open();
				while (x.Next())
				{
					x.Read(1, out styleId);
					list.Add(styleId);
					alreadyFound = alreadyFound || (styleId == Request.StyleId);
				}
			}

			if (!alreadyFound)
			{
				list.Add(Request.StyleId);
			}

			return list;
		}

		/// <summary>
		/// Blocks are emitted in list order, so under the CSS cascade a later style wins over an
		/// earlier one for rules of equal specificity.
		/// </summary>
		private string LoadStylesCSS(IConnection db, List<long> styles)
		{
			StringBuilder builder = new StringBuilder();
			foreach (long id in styles)
			{
				LoadStyle(db, builder, id);
			}
			return builder.ToString();
		}

		private void LoadStyle(IConnection db, StringBuilder builder, long styleId)
		{
			builder.AppendLine("    <style type=\"text/css\">");
			if (styleId == Request.StyleId) //The selected style must be pitched against the solution one.
			{
				builder.Append(EscapeStyleContent(Request.StyleCSS));
			}
			else
			{
				builder.Append(EscapeStyleContent(LoadStyle(db, styleId)));
			}
			builder.AppendLine("    </style>");
		}

		/// <summary>
		/// Rewrites every "&lt;/" as "&lt;\/" so the CSS cannot close the style element early; for
		/// example, "&lt;/style&gt;" becomes "&lt;\/style&gt;". Null or empty input is returned
		/// unchanged.
		/// </summary>
		private static string EscapeStyleContent(string css)
		{
			if (string.IsNullOrEmpty(css))
			{
				return css;
			}
			return css.Replace("</", "<\\/");
		}

		/// <summary>
		/// Reads the stored style for styleId from the solution and serializes it to CSS text.
		/// </summary>
		private string LoadStyle(IConnection db, long styleId)
		{
			StyleReader reader = new StyleReader();
			CssStyle style = reader.ReadFromSolution(db, styleId);
			return style.ToCSS();
		}

		private string BuildHtml(string styles, string body)
		{
			StringBuilder builder = new StringBuilder();
			BeginHtml(builder);
			AddHead(builder, styles);
			builder.AppendLine(body); //And body and end.
			EndHtml(builder);

			return builder.ToString();
		}

		private static void BeginHtml(StringBuilder builder)
		{
			builder.Append("<!DOCTYPE html>" + @"
<html>
<head>
	<meta" + " charset=\"UTF-8\">" + @"
	<meta name=""generated-with"" content=""Velvizo Modeler"">");
		}

		private void AddHead(StringBuilder builder, string styles)
		{
			builder.Append("    <head>");
			AddHeadInnerHtml(builder, styles);
			builder.AppendLine("    </head>");
		}

		private void AddHeadInnerHtml(StringBuilder builder, string styles)
		{
			builder.Append(@"
		<meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8"">
		<meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
");
			builder.AppendLine(@"
		<!-- Tufuyyguuj - to identify ModelerEngine -->
		<link rel=""stylesheet"" type=""text/css"" href=""assets/css/jquery.webui-popover.min.css"">
		<link rel=""stylesheet"" type=""text/css"" href=""assets/css/summernote.css"">");
			builder.AppendLine(styles);
			builder.Append("<base href=\"");
			// Encoding keeps quotes or ampersands in the URL from ending the attribute value
			// early.
			builder.Append(WebUtility.HtmlEncode(Request.BaseURL));
			builder.AppendLine("\" />");
		}

		private static void EndHtml(StringBuilder builder)
		{
			builder.AppendLine("    </body>\r\n</html>");
		}

		private string BuildHead(string styles)
		{
			StringBuilder builder = new StringBuilder();
			AddHeadInnerHtml(builder, styles);
			return builder.ToString();
		}

	#endregion
	}
}
