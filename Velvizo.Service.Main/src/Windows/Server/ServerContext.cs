/*
 * Adapts one HttpListenerContext to the IHttpServerContext interfaces that request handlers use.
 * ServerContext wraps the request and the response once, when it is constructed. Each wrapper
 * forwards every member straight to the underlying HttpListener object, so nothing is copied or
 * cached and every read sees the listener's live state. Each wrapper also implements its own
 * cookie and header interfaces and returns itself from Cookies and Headers, so one object serves
 * all three views. Both lookups are named Get, so they are implemented explicitly to keep the two
 * apart.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Velvizo.Execution.Node;

namespace Velvizo.Windows.Server
{
    /// <summary>
    /// One HttpListener request and its response, seen through the Velvizo.Execution.Node
    /// interfaces.
    /// </summary>
    sealed class ServerContext : IHttpServerContext
    {
        /// <summary>
        /// Both wrappers are created here, and the get-only properties hand out those same
        /// instances for the life of the context.
        /// </summary>
        public ServerContext(HttpListenerContext context)
        {
            Request = new ServerRequest(context.Request);
            Response = new ServerResponse(context.Response);
        }

        public IHttpRequest Request { get; }
        public IHttpResponse Response { get; }
    }

    sealed class ServerRequest : IHttpRequest, ICookies, IRequestHeaders
    {
        readonly HttpListenerRequest _request;

        public ServerRequest(HttpListenerRequest request)
        {
            _request = request;
        }

        public ICookies Cookies => this;
        public Uri Url => _request.Url;
        // HttpListener's own UserHostAddress is the local end point; the client is the remote one.
        public string UserHostAddress => _request.RemoteEndPoint.Address.ToString();
        public NameValueCollection QueryString => _request.QueryString;
        public bool HasEntityBody => _request.HasEntityBody;
        public Stream InputStream => _request.InputStream;
        public Encoding ContentEncoding => _request.ContentEncoding;
        public string HttpMethod => _request.HttpMethod;
        public string UserAgent => _request.UserAgent;
        /// <summary>
        /// This is the same end point that UserHostAddress reads, returned whole with its port.
        /// </summary>
        public IPEndPoint RemoteEndPoint => _request.RemoteEndPoint;
        public IRequestHeaders Headers => this;

        /// <summary>
        /// The CookieCollection indexer returns null when the request has no cookie of that name.
        /// </summary>
        Cookie ICookies.Get(string name) => _request.Cookies[name];
        /// <summary>
        /// NameValueCollection.Get returns null for an absent header, and joins repeated values
        /// with commas.
        /// </summary>
        string IRequestHeaders.Get(string name) => _request.Headers.Get(name);
    }

    sealed class ServerResponse : IHttpResponse, ICookies, IResponseHeaders
    {
        readonly HttpListenerResponse _response;

        public ServerResponse(HttpListenerResponse response)
        {
            _response = response;
        }

        public ICookies Cookies => this;
        public Stream OutputStream => _response.OutputStream;
        public IResponseHeaders Headers => this;
        /// <summary>
        /// Setters go straight to the listener response. HttpServer and VelvizoHost both set the
        /// length and type before writing the body.
        /// </summary>
        public long ContentLength64 { get => _response.ContentLength64; set => _response.ContentLength64 = value; }
        public bool SendChunked { get => _response.SendChunked; set => _response.SendChunked = value; }
        public string ContentType { get => _response.ContentType; set => _response.ContentType = value; }
        public int StatusCode { get => _response.StatusCode; set => _response.StatusCode = value; }
        public string StatusDescription { get => _response.StatusDescription; set => _response.StatusDescription = value; }

        /// <summary>
        /// HttpServer.Serve closes the response again after the handler and ignores any exception
        /// from that second close.
        /// </summary>
        public void Close() => _response.Close();
        public void AddHeader(string header, string value) => _response.AddHeader(header, value);
        public void Redirect(string address) => _response.Redirect(address);

        Cookie ICookies.Get(string name) => _response.Cookies[name];
        string IResponseHeaders.Get(string header) => _response.Headers.Get(header);
        /// <summary>
        /// This goes through the header collection with a typed header name, while AddHeader takes
        /// the name as a string.
        /// </summary>
        void IResponseHeaders.Add(HttpResponseHeader header, string value) => _response.Headers.Add(header, value);
    }
}
