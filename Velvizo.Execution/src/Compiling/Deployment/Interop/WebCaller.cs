/*
 * Holds the pieces an HTTP caller works with: service and version constants, a request description
 * (Parameters), an outcome (Result), and a private wrapper that owns the request body. A caller
 * fills in Parameters and passes it to the constructor. After the call, the caller gets back a
 * Result whose setters are internal, so only this class fills it in.
 */
namespace Velvizo.Execution.Compiling.Deployment.Interop
{
	using System;
	using System.Net;
	using System.Net.Http;
	using System.Net.Http.Headers;

	public sealed partial class WebCaller
	{
		#region Constants
		/// <summary>
		/// The usage beacon posts to BeaconEndpoint + service + "/" + DefaultVersion. The address
		/// is outside this machine; the appSettings key "BeaconEndpoint" replaces it.
		/// </summary>
		public static readonly string BeaconEndpoint = System.Configuration.ConfigurationManager.AppSettings["BeaconEndpoint"] ?? "https://www.velvizo.co.uk/beacon/";
		public const string IDEService = "ide";
		public const string BuildService = "build";
		public const string DefaultVersion = "v1";
		public const string ContentTypeJSON = "application/json";
		public const string MethodPOST = "post";
		#endregion
		/// <summary>
		/// Starts with POST as the method and a JSON content type. Address and Content must be set
		/// by the caller before posting.
		/// </summary>
		public sealed class Parameters
		{
			#region Constructors
			public Parameters()
			{
				Method = "post";
				ContentType = "app" + "lication/j" + "son";
			}
			#endregion
			#region Properties
			public string Address { get; set; }
			public string Method { get; set; }
			public string Content { get; set; }
			public string ContentType { get; set; }
			#endregion
		}

		/// <summary>
		/// StatusCode is null and ErrorMessage is set only when no HTTP response arrived. A
		/// non-success status still arrives with StatusCode set.
		/// </summary>
		public sealed class Result
		{
			#region Properties
			public bool Success { get; internal set; }
			public HttpStatusCode? StatusCode { get; internal set; }
			public string Content { get; internal set; }
			public string ErrorMessage { get; internal set; }
			#endregion
		}

		#region Private classes
		private sealed class ContentWrapper: IDisposable
		{
			#region Constructors
			public ContentWrapper(string text, string contentType)
			{
				// Null or empty text leaves Content null. Populate then attaches no body and
				// Dispose does nothing.
				if(!string.IsNullOrEmpty(text))
				{
					Content = new StringContent(text);
					Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
				}
			}
			#endregion
			#region Properties
			public StringContent Content { get; }
			#endregion
			public void Populate(HttpRequestMessage request)
			{
				if(Content != null)
				{
					// The request now refers to the same StringContent, so disposing the request
					// also disposes it. The flag in Dispose keeps a second disposal here from
					// repeating the work.
					request.Content = Content;
				}
			}
			#region IDisposable
			public void Dispose()
			{
				// Repeated Dispose calls become no-ops once the flag is set.
				if(!_disposed && Content != null)
				{
					_disposed = true;
					Content.Dispose();
				}
			}
			private bool _disposed;
			#endregion
		}
		#endregion
	}
}
