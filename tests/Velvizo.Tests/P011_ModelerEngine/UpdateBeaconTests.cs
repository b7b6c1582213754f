/*
 * Runs the update check and the usage beacon against a local HttpListener. The listener records
 * each request as method, path and body, and answers every request with the current value of
 * version. A background thread serves requests until the finally block closes the listener. The
 * assertions rely on the order of the four recorded requests: two update checks, then the login
 * and logout beacons.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Velvizo.ModelerEngine.Commands.Transport;
using Velvizo.ModelerEngine.Front;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    // App.config's UpdateCheckAddress and BeaconEndpoint point at this listener; in the modeler's
    // collection, so the beacon's stored GUID goes to the fixture's temporary settings folder.
    [Collection(nameof(ModelerCollection))]
    public class UpdateBeaconTests
    {
        readonly ModelerFixture _f;
        public UpdateBeaconTests(ModelerFixture f) { _f = f; }

        [Fact]
        public async Task UpdateCheckAndBeaconReachTheConfiguredListener()
        {
            // The listener thread captures this variable, so reassigning it later changes the
            // reply to every following request.
            string version = "99.1.2.3|notes";
            var seen = new List<string>();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:47613/");
            listener.Start();
            // IsBackground keeps the serving thread from holding the process open.
            new Thread(() =>
            {
                // The two catches let the loop end quietly once the listener is closed.
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        // Entries are added on the listener thread under a lock on the list. A GET
                        // with no body ends in a trailing space, as the first assertion shows.
                        lock (seen) seen.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + new StreamReader(context.Request.InputStream).ReadToEnd());
                        byte[] reply = Encoding.UTF8.GetBytes(version);
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (System.ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            try
            {
                var check = Factory.CheckUpdates();
                await _f.Service.ExecuteDebug(check);
                Assert.True(check.Response.Success, check.Response.UserErrorMessage);
                Assert.True(check.Response.NewVersionAvailable);
                Assert.Equal("99.1.2.3", check.Response.NewVersionName);
                Assert.Equal(CheckUpdates.GetCurrentVersion().ToString(), check.Response.Current);

                // The second check receives the reply 1.2 and must report failure. It fills the
                // second recorded slot.
                version = "1.2";
                var bad = Factory.CheckUpdates();
                await _f.Service.ExecuteDebug(bad);
                Assert.False(bad.Response.Success);

                // The beacons are sent through their own Send rather than through the service, and
                // they still reach the same listener.
                await Factory.UsageBeacon(UsageBeaconType.Login).Send();
                await Factory.UsageBeacon(UsageBeaconType.Logout).Send();
                // The four entries are the two version requests, then the login and logout beacons
                // at indexes 2 and 3.
                Assert.Equal(4, seen.Count);
                Assert.Equal("GET /version.txt ", seen[0]);
                Assert.StartsWith("POST /beacon/ide/v1 {\"", seen[2]);
                Assert.Contains("\"TimeOffset\":\"", seen[2]);
                // Substring(20) drops the 20 characters of "POST /beacon/ide/v1 " from the login
                // entry. The logout entry's text from index 22 on must equal that body exactly.
                Assert.Equal(seen[2].Substring(20), seen[3].Substring(22));
            }
            finally { listener.Close(); }
        }
    }
}
