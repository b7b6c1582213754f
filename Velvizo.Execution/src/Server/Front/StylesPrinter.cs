/*
 * Writes the stylesheets of a virtual document tree into a shared StringBuilder, either as link
 * tags for the web or as inline style blocks for email. Both paths first emit the model styles
 * from the root and its direct child documents, dropping repeats by style id. They then handle the
 * root's external CSS entries. For email, each sheet is downloaded over HTTP one at a time, with
 * relative hrefs resolved against a base URL.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Velvizo.Execution.Server.VirtualDom;
using static Velvizo.Execution.Server.VirtualDom.DocumentScripts;
using static System.String;

namespace Velvizo.Execution.Server.Front {

  internal sealed class StylesPrinter {

		readonly StringBuilder _builder;

    readonly VirtualDocument _root;

		/// <summary>
		/// One static client is shared by every instance, so all downloads reuse it.
		/// </summary>
		static readonly HttpClient _client = new HttpClient();

    public StylesPrinter(StringBuilder builder, VirtualDocument root)
    {
      _root = root;
			_builder = builder;
    }

    IEnumerable<StyleInstance> CollectStyles()
    {
      // Keeps the first instance seen for each StyleId; root styles are yielded before child ones,
      // so a root style wins over a child's with the same id.
      var ids = new HashSet<long>();

      foreach (var style in CollectStyles(_root, 0))
      {
        if (ids.Contains(style.StyleId))
          continue;

        ids.Add(style.StyleId);
        yield return style;
      }
    }

    /// <summary>
    /// Yields the document's own styles with the given prefix, then each direct child's styles with
    /// that child's key; grandchildren are not visited.
    /// </summary>
    IEnumerable<StyleInstance> CollectStyles(VirtualDocument document, int prefix)
    {
      foreach (var item in document.Styles)
			{
				yield return new StyleInstance(item, prefix);
			}

			foreach (var cr in document.ChildDocuments)
			{
				foreach (var item in cr.Value.Styles)
				{
					yield return new StyleInstance(item, cr.Key);
				}
			}
    }

    public void PrintForWeb()
    {
			PrintWebModel();
			WriteIncludedCSS();
		}

		void PrintWebModel()
		{
			foreach (var style in CollectStyles())
			{
				style.PrintForWeb(_builder);
			};
		}

		void WriteIncludedCSS()
    {
      foreach (var entry in _root.IterateExternalCSS())
        WriteIncludedCSS(entry);
    }

    void WriteIncludedCSS(Entry entry)
    {
      _builder.Append("<link rel=\"stylesheet\" href=\"");
      _builder.Append(entry.Address);
      _builder.Append("\"");

      // Option is appended raw after the href attribute; nothing extra is written when it is null
      // or empty.
      if (!IsNullOrEmpty(entry.Option))
      {
        _builder.Append(" ");
        _builder.Append(entry.Option);
      }

      _builder.AppendLine(" />");
    }

    /// <summary>
    /// Model styles are embedded before external sheets. A failed download or unresolvable link
    /// throws and stops the rest, leaving already appended blocks in the builder.
    /// </summary>
    public async Task PrintForEmail(string baseURL)
    {
      await EmailModelStyles(baseURL);
      await EmailIncludedCSS(baseURL);
    }

    private async Task EmailModelStyles(string baseURL)
    {
      var styles = CollectStyles();

      foreach (var style in styles)
        await EmailStyle(style.HRef, baseURL);
    }

    private async Task EmailIncludedCSS(string baseURL)
    {
      var styles = _root.IterateExternalCSS();

      foreach (var style in styles)
        await EmailStyle(style.Address, baseURL);
    }

    async Task EmailStyle(string href, string baseURL)
    {
      var address = GetAddress(href, baseURL);
      var style = await DownloadStyle(address);
      EmbedStyle(style);
    }

    System.Uri GetAddress(string href, string baseURL)
    {
      if (System.Uri.TryCreate(href, System.UriKind.Absolute, out var url))
        return url;

      if (System.Uri.TryCreate(baseURL, System.UriKind.Absolute, out var @base)
        && System.Uri.TryCreate(@base, href, out url))
      {
        return url;
      }
      
      throw new System.ArgumentException("Cannot resolve a link to a style sheet");
    }

    async Task<string> DownloadStyle(System.Uri address)
    {
      return await _client.GetStringAsync(address);
    }

    void EmbedStyle(string style)
    {
      _builder.AppendLine("<style type=\"text/css\">");
      // The downloaded text is inserted verbatim between the tags.
      _builder.AppendLine(style);
      _builder.AppendLine("</style>");
    }
  }
}
