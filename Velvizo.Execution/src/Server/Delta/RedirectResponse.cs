/*
 * Builds a Newtonsoft.Json message holding the Redirect code and a target address;
 * DocumentController.GetRedirect returns it as the client answer.
 */
using System;
using Velvizo.Execution.Server;
using Newtonsoft.Json;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class RedirectResponse
	{
		public DeltaResponseCode Code { get; set; }
		public string Address { get; set; }

		public RedirectResponse(string address)
		{
			Code = DeltaResponseCode.Redirect;
			Address = address;
		}

		public string ToJSON()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
