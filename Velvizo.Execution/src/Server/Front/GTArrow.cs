/*
 * Reads a POST request body as JSON into an object. The object holds an element id, an event name,
 * an optional table id with row and column, and a list of form element states. Read returns false
 * with a null arrow when the body is absent or empty, when the JSON is malformed, or when it
 * deserializes to null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Node;
using Newtonsoft.Json;

namespace Velvizo.Execution.Server.Front
{
	[Serializable]
	internal sealed class GTArrow
	{
		private string _elementId;
		private string _eventName;
		private string _tableId;
		private int? _row;
		private int? _col;
		private List<FormElementData> _elements;

		public string ElementId {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _elementId; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _elementId = value; }
		}

		public string EventName {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _eventName; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _eventName = value; }
		}

		public string TableId {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _tableId; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _tableId = value; }
		}

		public int? Row {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _row; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _row = value; }
		}

		public int? Col {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _col; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _col = value; }
		}

		public List<FormElementData> Elements {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _elements; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _elements = value; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool Read(IHttpServerContext context, out GTArrow arrow)
		{
			// The body is read before the try block, so stream or decoding errors propagate out of
			// Read instead of returning false.
			string postData = GetRequestPostData(context.Request);
			if (string.IsNullOrEmpty(postData)) {
				arrow = null;
				return false;
			}
			try {
				// With TypeNameHandling.None, any $type property in the body is ignored, and only
				// the declared member types are created.
				arrow = JsonConvert.DeserializeObject<GTArrow> (postData, new JsonSerializerSettings {
					TypeNameHandling = TypeNameHandling.None
				});
				// A body of the literal JSON null deserializes to null and is reported as a failed
				// read.
				return arrow != null;
			} catch (JsonException) {
				arrow = null;
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string GetRequestPostData(IHttpRequest request)
		{
			// With no entity body, this returns an empty string, which Read treats as no data.
			if (!request.HasEntityBody) {
				return string.Empty;
			}
			// Disposing the reader also closes the request input stream, so the body can be read
			// only once per request.
			using (var body = new StreamReader(request.InputStream, request.ContentEncoding)) {
				return (body.ReadToEnd());
			}
		}
	}
}
