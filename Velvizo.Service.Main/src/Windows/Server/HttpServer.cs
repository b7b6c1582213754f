using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using Velvizo.Execution.Node;
using Velvizo.Execution.Server.Front;
using Velvizo.Execution.Services;

namespace Velvizo.Windows.Server
{
    /// <summary>
    /// IHttpServer over System.Net.HttpListener. Each request is raised through ProcessRequest on
    /// a pool thread, and its response is closed after the handler. Files under /gtscripts/,
    /// /gtFiles/ and /framework/ are served from the "static" folder beside the program when they
    /// exist there.
    /// </summary>
    public sealed class HttpServer : IHttpServer
    {
        static readonly string[] StaticRoots = { "/gtscripts/", "/gtFiles/", "/framework/" };
        readonly HttpListener _listener = new HttpListener();
        readonly Connections _connections = new Connections();

        public HttpServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
        }

        public Connections Connections => _connections;
        public event EventHandler<ServerRequestEventArgs> ProcessRequest;
        public string DefaultPackage { get; set; }
        public string DefaultForm { get; set; }

        public void RunBackground()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        void Accept()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Close ends the wait with an exception; nothing else may escape this thread.
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            try
            {
                if (!ServeFile(context))
                {
                    ProcessRequest?.Invoke(this, new ServerRequestEventArgs(new ServerContext(context)));
                }
            }
            catch (Exception e)
            {
                // An exception must not leave a pool thread (it would end the process); the
                // client gets a 500 unless the reply had already begun.
                ErrorLogger.Log(e.ToString());
                try { context.Response.StatusCode = 500; } catch (InvalidOperationException) { }
            }
            finally
            {
                // The handlers close the output stream, not always the response (keep-alive,
                // discard and expired-link replies write nothing).
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        bool ServeFile(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "static", path.TrimStart('/'));
            if (!Array.Exists(StaticRoots, root => path.StartsWith(root)) || !File.Exists(file))
            {
                return false;
            }
            byte[] data = File.ReadAllBytes(file);
            context.Response.ContentType = MimeMapping.GetMimeMapping(file);
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            return true;
        }

        public void Close()
        {
            _listener.Close();
        }

        public void Dispose()
        {
            Close();
            _connections.Dispose();
        }
    }
}
