/*
 * Sends each IHostProxy call to the host as one HTTP request and turns the HostReply it gets back
 * into the method's result. Every public method goes through Call and names the operation with
 * nameof, so the method string is the same one VelvizoHost.Execute switches on. Arguments travel
 * in Name and Bucket, and results come back in Text, Settings and Success. Nothing stays open
 * between calls; closing only sets IsOpen, which makes later calls throw.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using Velvizo.ModelerEngine.Node;
using Velvizo.Standalone.Settings;

namespace Velvizo.Windows.Host
{
    /// <summary>
    /// The client of the host's control endpoint: each call is POSTed to it as a HostCall
    /// (DataContract XML), and an error in the host comes back as the platform's fault exception
    /// with its message.
    /// </summary>
    sealed class HostProxy : IHostProxy
    {
        /// <summary>
        /// Each is built once and shared by every call; the host builds serializers for the same
        /// two types, so both sides must keep the HostCall and HostReply contracts in step.
        /// </summary>
        static readonly DataContractSerializer CallSerializer = new DataContractSerializer(typeof(HostCall));
        static readonly DataContractSerializer ReplySerializer = new DataContractSerializer(typeof(HostReply));
        readonly IPlatformNode _platform;
        readonly string _address;

        public HostProxy(IPlatformNode platform, string address)
        {
            _platform = platform;
            _address = address;
        }

        /// <summary>
        /// Starts true; only Abort and Close change it, and nothing sets it back.
        /// </summary>
        public bool IsOpen { get; private set; } = true;

        HostReply Call(string method, string name = null, BaseBucket bucket = null)
        {
            if (!IsOpen)
            {
                throw new ObjectDisposedException(nameof(HostProxy));
            }
            var request = (HttpWebRequest)WebRequest.Create(_address);
            request.Method = "POST";
            request.ContentType = "application/xml";
            // Without this, a system web proxy configured on the machine could be used for the
            // request.
            request.Proxy = null;
            // The request stream is written and disposed before GetResponse, so the whole call
            // body has been sent when the reply is awaited.
            using (Stream body = request.GetRequestStream())
            {
                CallSerializer.WriteObject(body, new HostCall { Method = method, Name = name, Bucket = bucket });
            }
            HostReply reply;
            using (WebResponse response = request.GetResponse())
            using (Stream body = response.GetResponseStream())
            {
                reply = (HostReply)ReplySerializer.ReadObject(body);
            }
            // The host fills Error only when it caught an exception, and leaves the other fields
            // at their defaults then.
            if (reply.Error != null)
            {
                throw _platform.BuildFaultException(reply.Error);
            }
            return reply;
        }

        public string GetUserName() => Call(nameof(GetUserName)).Text;
        public void Ping() => Call(nameof(Ping));
        public VelvizoSettings LoadSettings() => Call(nameof(LoadSettings)).Settings;
        public void AddBucket(BaseBucket site) => Call(nameof(AddBucket), null, site);
        public void ModifyBucket(string name, BaseBucket site) => Call(nameof(ModifyBucket), name, site);
        public void DeleteBucket(string name) => Call(nameof(DeleteBucket), name);
        public void Start(string bucketName) => Call(nameof(Start), bucketName);
        public void Stop(string bucketName) => Call(nameof(Stop), bucketName);

        public bool TestConnection(SiteRecord site, out string error)
        {
            // The SiteRecord travels as the bucket; the host puts the test's outcome in Success
            // and its error text in Text.
            HostReply reply = Call(nameof(TestConnection), null, site);
            error = reply.Text;
            return reply.Success;
        }

        /// <summary>
        /// Neither one releases anything, because no connection is held between calls.
        /// </summary>
        public void Abort() => IsOpen = false;
        public void Close() => IsOpen = false;
    }
}
