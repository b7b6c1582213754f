/*
 * Sends the request described by Parameters through one HttpClient, created in the static
 * constructor and shared by every instance. Post waits for and reads the response body. Beacon
 * returns once headers arrive and leaves Result.Content null. An HttpRequestException becomes a
 * failed Result carrying its message and no status code. Other exceptions propagate to the caller.
 */
namespace Velvizo.Execution.Compiling.Deployment.Interop
{
	using System;
	using System.Net.Http;
	using System.Threading.Tasks;

	partial class WebCaller
	{
		#region Fields
		/// <summary>
		/// Shared across all instances and requests, so it is created once and never disposed here.
		/// </summary>
		private static readonly HttpClient _client;
		private readonly Parameters _parameters;
		#endregion
		#region Constructors
		static WebCaller()
		{
			_client = new HttpClient();
		}
		public WebCaller(Parameters parameters)
		{
			_parameters = parameters;
			return;
		}
		#endregion
		#region Methods
		public async Task<Result> Post() => await Post(true);
		public async Task<Result> Beacon() => await Post(false);
		#endregion
		#region Private
		private async Task<Result> Post(bool waitContent)
		{
			// -- Prepare the request
			Result result;
			HttpMethod httpMethod = new HttpMethod(_parameters.Method);
			try
			{
				using(var request = new HttpRequestMessage(httpMethod, _parameters.Address))
				{
					// The usings unwind in reverse order: response, then content wrapper, then
					// request.
					using(var content = new ContentWrapper(_parameters.Content, _parameters.ContentType))
					{
						content.Populate(request);
						HttpCompletionOption completionOption = GetCompletionOption(waitContent);
						// -- Send it
						using(var response = await _client.SendAsync(request, completionOption))
						{
							// -- Receive back
							string responseContent = null;
							// In beacon mode the body is never read. The using still disposes the
							// response.
							if(waitContent)
							{
								responseContent = await response.Content.ReadAsStringAsync();
							}
							// -- Compose the answer
							result = new Result()
							{
								Success = response.IsSuccessStatusCode,
								StatusCode = response.StatusCode,
								Content = responseContent
							};
						}
					}
				}
				// HTTP error statuses do not throw here. They return with Success false and the
				// status code set.
				return result;
			}
			catch(HttpRequestException exc)
			{
				result = new Result()
				{
					Success = false,
					StatusCode = null,
					ErrorMessage = exc.Message
				};
				return result;
			}
		}
		/// <summary>
		/// ResponseHeadersRead lets SendAsync finish when headers arrive, without buffering the
		/// body. ResponseContentRead waits for the whole body first.
		/// </summary>
		private HttpCompletionOption GetCompletionOption(bool waitContent)
		{
			if(waitContent)
			{
				return HttpCompletionOption.ResponseContentRead;
			}
			return HttpCompletionOption.ResponseHeadersRead;
		}
		#endregion
	}
}
