/*
 * Serves a file download from a one-time link. It finds or creates the caller's connection and
 * reads three positional query-string values: a document id, a parameter bag id and a redirect
 * target for expired links. It looks up the bag in that document. If the bag holds exactly one
 * value, that value is taken as a file path and the file is streamed as an attachment. Otherwise
 * the client gets the link-expired reply. Process must set _connection before ReadParameters runs,
 * because the lookup depends on it.
 */
using System.Collections.Specialized;
using System.IO;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Node;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Front
{
	internal sealed class GetFileHandler
	{
		private readonly RequestContext _context;
		private string _redirectExpired;
		private Connection _connection;
		private string _path;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public GetFileHandler (RequestContext context)
		{
			_context = context;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Process()
		{
			_connection = _context.Server.Connections.EnsureConnection(_context.Listener);
			if (ReadParameters(_context.Listener.Request.QueryString)) {
				WriteFile(_path);
				return;
			}
			_context.RequestHandler.ReplyLinkExpired(_redirectExpired);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ReadParameters(NameValueCollection queryString)
		{
			// Values are taken by position, not by key, so their order in the link matters. With
			// fewer than three values, the link counts as expired.
			if (queryString.Count >= 3) {
				const int documentIdString = 0;
				const int parameterBagName = 1;
				const int redirectExpiredString = 2;
				string documentId = queryString.Get(documentIdString);
				string parameterBagId = queryString.Get(parameterBagName);
				_redirectExpired = queryString.Get(redirectExpiredString);
				if (_connection.TryGetDocument(documentId, out PageBucket bucket)) {
					if (bucket.Document.TryGetParameterBag(parameterBagId, -1, out ParameterBag bag)) {
						// A bag with zero values or more than one value is rejected just like a
						// missing bag.
						if (bag.Count == 1) {
							_path = (string) bag.GetValue(0);
							bucket.Document.DisposeIfNeeded(bag);
							return true;
						}
					}
				}
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteFile(string path)
		{
			IHttpResponse response = _context.Listener.Response;
			using (FileStream fs = File.OpenRead(path)) {
				const string contentDisposition = @"content-disposition";
				const string attachmentString = @"attachment; filename=";
				string filename = Path.GetFileName(path);
				// The length is fixed from the file size and chunking is off, so the client knows
				// the download size in advance.
				response.ContentLength64 = fs.Length;
				response.SendChunked = false;
				response.ContentType = @"application/octet-stream";
				response.AddHeader(contentDisposition, attachmentString + filename);
				WriteFileContents(response, fs);
				response.StatusCode = 200;
				response.StatusDescription = @"OK";
				response.OutputStream.Close();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void WriteFileContents(IHttpResponse response, FileStream fs)
		{
			// 0x10000 is a 64 KiB buffer. The loop ends when Read returns 0 at end of file, and
			// each chunk is flushed to the client as it is written.
			byte[] buffer = new byte[0x10000];
			int len;
			using (BinaryWriter writer = new BinaryWriter(response.OutputStream)) {
				while ((len = fs.Read(buffer, 0, buffer.Length)) > 0) {
					writer.Write(buffer, 0, len);
					writer.Flush();
				}
			}
		}
	}
}
