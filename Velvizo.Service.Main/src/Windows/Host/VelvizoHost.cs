/*
 * Loads the saved settings, starts a runner for every enabled bucket, and then serves the proxy's
 * calls from its HTTP endpoint. Each request body is read as a HostCall and dispatched by method
 * name in Execute. The reply is a HostReply that carries either the results or the error message.
 * _active maps bucket names to running IBucketRunner instances: Open fills it, the Start and Stop
 * calls change it, and Close stops and empties it. Open must run before any call arrives, because
 * OnCall locks _settings, which Open loads.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Velvizo.Execution.Node;
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine.Commands.Host;
using Velvizo.ModelerEngine.Execution;
using Velvizo.ModelerEngine.Node;
using Velvizo.Standalone.Settings;

namespace Velvizo.Windows.Host
{
    /// <summary>
    /// The service's host: it runs the enabled buckets of the settings, and takes the calls of
    /// IHostProxy on 127.0.0.1 (WinPlatform.HostPrefix), one at a time, through the host
    /// commands.
    /// </summary>
    public sealed class VelvizoHost : IDisposable
    {
        static readonly DataContractSerializer CallSerializer = new DataContractSerializer(typeof(HostCall));
        static readonly DataContractSerializer ReplySerializer = new DataContractSerializer(typeof(HostReply));
        readonly IPlatformNode _platform;
        /// <summary>
        /// Keyed by bucket name and also handed to StopSite; assigning by name overwrites whatever
        /// runner was stored under that name.
        /// </summary>
        readonly ConcurrentDictionary<string, IBucketRunner> _active = new ConcurrentDictionary<string, IBucketRunner>();
        VelvizoSettings _settings;
        IHttpServer _endpoint;

        public VelvizoHost(IPlatformNode platform)
        {
            _platform = platform;
        }

        /// <summary>
        /// A bucket that fails to start is logged and stays enabled, so it is tried again at the
        /// next start.
        /// </summary>
        public void Open()
        {
            _settings = VelvizoSettings.Load();
            // The enabled names are collected into a list before any bucket starts, so the loop
            // does not enumerate the settings' Buckets while StartSite runs.
            foreach (string name in _settings.Buckets.Where(b => b.Value.Enabled).Select(b => b.Key).ToList())
            {
                try
                {
                    // Each start is caught on its own, so one failing bucket neither stops the
                    // others nor keeps the endpoint from opening.
                    _active[name] = new StartSite(_platform, _settings, name).Start();
                }
                catch (Exception e)
                {
                    _platform.EventLogger.WriteError(WinPlatform.ServiceName, name + ": " + e.Message);
                }
            }
            _endpoint = _platform.CreateServer(WinPlatform.HostPrefix);
            // The handler is attached before RunBackground, so no request can be raised before
            // OnCall is subscribed.
            _endpoint.ProcessRequest += OnCall;
            _endpoint.RunBackground();
        }

        /// <summary>
        /// The runners are stopped directly, not through StopSite, which would save them as
        /// disabled: they start again with the service.
        /// </summary>
        public void Close()
        {
            // The endpoint goes first, so no further call is accepted while the runners stop.
            // Because _endpoint is set to null and _active is cleared, a second Close does
            // nothing.
            _endpoint?.Dispose();
            _endpoint = null;
            foreach (IBucketRunner runner in _active.Values)
            {
                runner.StopExecution();
                runner.Dispose();
            }
            _active.Clear();
        }

        public void Dispose()
        {
            Close();
        }

        void OnCall(object sender, ServerRequestEventArgs e)
        {
            var reply = new HostReply();
            try
            {
                // A body that fails to deserialize lands in the catch below, like a failing
                // command does.
                var call = (HostCall)CallSerializer.ReadObject(e.Context.Request.InputStream);
                // Every command changes the one settings instance.
                lock (_settings)
                {
                    Execute(call, reply);
                }
            }
            catch (Exception error)
            {
                // Only the message crosses the wire; HostProxy turns it back into a fault
                // exception.
                reply.Error = error.Message;
            }
            // The reply is serialized into memory first so ContentLength64 can be set before any
            // body byte is written. GetBuffer may be longer than the data, so only body.Length
            // bytes are sent.
            var body = new MemoryStream();
            ReplySerializer.WriteObject(body, reply);
            IHttpResponse response = e.Context.Response;
            response.ContentType = "application/xml";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body.GetBuffer(), 0, (int)body.Length);
            // This completes the reply; HttpServer closes the response itself after the handler
            // returns.
            response.OutputStream.Close();
        }

        void Execute(HostCall call, HostReply reply)
        {
            // Cases are matched by nameof on the IHostProxy members, the same strings HostProxy
            // sends.
            switch (call.Method)
            {
                case nameof(IHostProxy.LoadSettings):
                    reply.Settings = _settings;
                    break;
                case nameof(IHostProxy.AddBucket):
                    // Any bucket that is not a SiteRecord is cast to RedirectRecord. A bucket of
                    // another type throws there, and its message comes back as Error.
                    if (call.Bucket is SiteRecord site)
                    {
                        new AddSiteCommand(_platform, _settings, site).Execute();
                    }
                    else
                    {
                        new AddRedirectCommand(_platform, _settings, (RedirectRecord)call.Bucket).Execute();
                    }
                    break;
                case nameof(IHostProxy.ModifyBucket):
                    new ModifySiteCommand(_platform, _settings, call.Name, call.Bucket).Execute();
                    break;
                case nameof(IHostProxy.DeleteBucket):
                    new DeleteSiteCommand(_platform, _settings, call.Name).Execute();
                    break;
                case nameof(IHostProxy.Start):
                    _active[call.Name] = new StartSite(_platform, _settings, call.Name).Start();
                    break;
                case nameof(IHostProxy.Stop):
                    // StopSite receives _active so it can take the runner out of it.
                    new StopSite(_platform.GetCertificateManager(), call.Name, _settings, _active).Stop();
                    break;
                case nameof(IHostProxy.TestConnection):
                    // The StartSite here is built with no bucket name and used only for the test;
                    // nothing is added to _active.
                    reply.Success = new StartSite(_platform, _settings, null).TestConnection((SiteRecord)call.Bucket, out string error);
                    reply.Text = error;
                    break;
                case nameof(IHostProxy.GetUserName):
                    reply.Text = _platform.GetFullUserName();
                    break;
                // The reply comes back empty with no Error, which only shows that the host
                // answered.
                case nameof(IHostProxy.Ping):
                    break;
                default:
                    // This exception is caught in OnCall like any other, and its message returns
                    // as Error.
                    throw _platform.BuildFaultException("Unknown call " + call.Method);
            }
        }
    }
}
