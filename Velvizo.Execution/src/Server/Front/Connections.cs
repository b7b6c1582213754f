/*
 * Tracks browser connections in a concurrent dictionary keyed by a random id that travels in an
 * HttpOnly cookie. EnsureConnection reads the cookie and reuses the stored connection only when
 * the request's host address matches the one recorded when the connection was created. Otherwise
 * it creates a new connection and writes a fresh cookie. Keep-alive and discard requests find the
 * connection by cookie and pass it a document id taken from the query string. A SessionCollector
 * started in the constructor, or a direct CleanupExpired call, prunes documents and connections
 * older than a cutoff.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

using Velvizo.Execution.Node;

namespace Velvizo.Execution.Server.Front
{
    public sealed class Connections : IDisposable
    {
        public const string CookieConnectionId = "_GTConnectionId";
        private readonly ConcurrentDictionary<string, Connection> _connections;
        private readonly SessionCollector _collector;

        /// <summary>
        /// The time that the last keep alive request was received.
        /// </summary>
        public DateTime LastKeepAliveUtc { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Connections()
        {
            CommonUI.AdmissionTicket.Validate();
            // The dictionary is created before the collector receives this instance and starts, so
            // it exists for any cleanup the collector runs.
            _connections = new ConcurrentDictionary<string, Connection>();
            _collector = new SessionCollector(this);

            // Collector start
            _collector.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetCurrentConnection(IHttpServerContext context, out Connection connection)
        {
            var connectionId = ReadConnectionId(context);

            // A stored connection is accepted only when the request's host address equals the one
            // recorded at creation; otherwise this returns false and EnsureConnection issues a new
            // id.
            if (string.IsNullOrEmpty(connectionId) is false &&
                _connections.TryGetValue(connectionId, out connection) &&
                connection.IpAddress == context.Request.UserHostAddress)
            {
                return true;
            }

            // The out value is cleared because TryGetValue may have filled it before the address
            // check failed.
            connection = null;
            return false;
        }

        /// <summary>
        /// Never should be used from a page - connection because it would break the port/remote ip validation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool TryGetConnectionUnsafe(string connectionId, out Connection connection)
        {
            return _connections.TryGetValue(connectionId, out connection);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public int GetActiveDocumentCount()
        {
            var sum = 0;

            foreach (var connection in _connections.Values)
            {
                sum += connection.GetActiveDocumentCount();
            }

            return sum;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Connection EnsureConnection(IHttpServerContext context)
        {
            if (TryGetCurrentConnection(context, out var connection))
            {
                return connection;
            }

            // Reached when there is no cookie, when the id is unknown (for example after cleanup
            // removed it), or when the address differs.
            connection = CreateConnection(context.Request.UserHostAddress);

            WriteConnectionId(context, connection.Id);

            return connection;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void DiscardNotification(IHttpServerContext context)
        {
            var connectionId = ReadConnectionId(context);

            // Unlike TryGetCurrentConnection, this makes no address check; nothing happens unless
            // both the connection and a document id from the query string are found.
            if (TryGetConnection(connectionId, out var connection) &&
                Connection.TryGetCurrentDocumentId(context.Request.QueryString, out var documentId))
            {
                connection.DiscardNotification(documentId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Connection CreateConnection(string ipAddress)
        {
            var id = GenerateId();
            var connection = new Connection(id, ipAddress);

            _connections.TryAdd(id, connection);

            return connection;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GenerateId()
        {
            using var generator = new RNGCryptoServiceProvider();
            var bytes = new byte[16];

            generator.GetBytes(bytes);

            // BitConverter.ToString writes each byte as two uppercase hex digits separated by
            // dashes, for example bytes 0x0A,0xFF give "0A-FF". Removing the dashes leaves a
            // 32-character id for the 16 bytes.
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetConnection(string connectionId, out Connection connection)
        {
            return _connections.TryGetValue(connectionId, out connection);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ReadConnectionId(IHttpServerContext context)
        {
            var cookie = context.Request.Cookies.Get(CookieConnectionId);

            // A missing cookie becomes an empty string, which never matches a stored key because
            // every stored id comes from GenerateId.
            return cookie is null ? "" : cookie.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteConnectionId(IHttpServerContext context, string id)
        {
            var writer = new CookieWriter(context.Response);

            // No Expires is set, so GetCookieCode omits the expires attribute and the browser
            // keeps it as a session cookie; path "/" sends it with every request to the server.
            writer.Write(new Cookie(CookieConnectionId, id)
            {
                HttpOnly = true, Path = "/"
            });
        }

        /// <summary>
        /// Records the keep alive time and keeps the current document of the connection alive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KeepAliveRequest(IHttpServerContext context)
        {
            // The timestamp is updated on every call, even when no connection or document is
            // found.
            LastKeepAliveUtc = DateTime.UtcNow;

            var connectionId = ReadConnectionId(context);

            if (_connections.TryGetValue(connectionId, out var connection) &&
                Connection.TryGetCurrentDocumentId(context.Request.QueryString, out var documentId))
            {
                connection.KeepAliveRequest(documentId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CleanupExpired(DateTime utcMin)
        {
            foreach (var entry in _connections)
            {
                // Each connection first has its expired documents pruned. Then the connection
                // itself is removed and disposed when its timestamp is strictly older than utcMin;
                // a connection stamped exactly utcMin stays.
                entry.Value.CleanupExpiredDocuments(utcMin);

                if (entry.Value.UtcTimeStamp < utcMin)
                {
                    _connections.TryRemove(entry.Key, out var connection);
                    connection.Dispose();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CleanupExpired()
        {
            // Runs the collector's tick handler on the calling thread, with this instance as the
            // sender.
            _collector.TimerTickHandler(this, new EventArgs());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            foreach (var connection in _connections.Values)
            {
                connection.Dispose();
            }

            _connections.Clear();
        }
    }
}
