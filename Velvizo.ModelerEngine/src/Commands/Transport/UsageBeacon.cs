/*
 * Sends a JSON POST to a beacon endpoint, carrying a locally stored identifier and the machine's
 * UTC offset. Send gets its parameters from BuildParameters, which pairs the endpoint chosen by
 * the beacon type with the built content, and hands them to WebCaller.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Interop;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Transport
{
	public sealed class UsageBeacon
	{
		private readonly UsageBeaconType _type;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal UsageBeacon(UsageBeaconType type)
        {
            _type = type;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task Send()
        {
            // Exceptions from building the parameters or from the call come out when the returned
            // task is awaited.
            await new WebCaller(BuildParameters()).Beacon();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal WebCaller.Parameters BuildParameters()
		{
            return new WebCaller.Parameters { Address = GetEndpoint(), Content = BuildContent(), ContentType = WebCaller.ContentTypeJSON, Method = WebCaller.MethodPOST };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetEndpoint()
        {
            string serviceName = GetServiceName();
            return WebCaller.BeaconEndpoint + serviceName + "/" + WebCaller.DefaultVersion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetServiceName()
        {
            // Only the value 0 selects the IDE service, and every other type value goes to the
            // build service.
            if ((int)_type == 0)
                return WebCaller.IDEService;
            return WebCaller.BuildService;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string BuildContent()
		{
            string guid = GetLocalGUID();
            string offset = GetTimeOffset().ToString(CultureInfo.InvariantCulture);
            // Both values are put into the template by text replacement and sent as JSON strings.
            return "{\"GUID\":\"GUID\", \"TimeOffset\":\"TIMEOFFSET\" }".Replace("GUID", guid).Replace("TIMEOFFSET", offset);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetLocalGUID()
		{
            string guid = ObjectStorer.Load<string>("GUID");
            // When nothing is stored yet, a new identifier is created and saved, and later beacons
            // reuse it.
            if (String.IsNullOrEmpty(guid))
			{
                guid = Guid.NewGuid().ToString();
                ObjectStorer.Save("GUID", guid);
			}
            return guid;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetTimeOffset()
        {
            // Offset in whole minutes, rounded: UTC+5:30 gives 330 and UTC-3 gives -180. Invariant
            // formatting in BuildContent keeps the sign as a plain minus.
            int offset = (int)Math.Round(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes);
            return offset;
        }
    }
}
