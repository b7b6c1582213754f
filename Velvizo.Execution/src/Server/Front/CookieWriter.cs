/*
 * Formats a System.Net Cookie as Set-Cookie header text and adds it to a response; GetCookieCode
 * can also be called on its own to get just the text.
 */
using System.Globalization;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using Velvizo.Execution.Node;

namespace Velvizo.Execution.Server.Front
{
    internal sealed class CookieWriter
    {
        private readonly IHttpResponse _response;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CookieWriter(IHttpResponse response)
        {
            CommonUI.AdmissionTicket.Validate();
            _response = response;
        }

        /// <summary>
        /// Stores a cookie in a response.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(Cookie cookie)
        {
            _response.Headers.Add(HttpResponseHeader.SetCookie, GetCookieCode(cookie));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetCookieCode(Cookie cookie)
        {
            var builder = new StringBuilder();

            builder.Append(cookie.Name);
            builder.Append("=");
            // The value goes as it is, so the browser sends back the same text.
            builder.Append(cookie.Value);
            builder.Append("; ");

            // An unset Expires is DateTime.MinValue, whose year is 1, so expires is written only
            // when a date was given. The "r" format produces the RFC 1123 date text.
            if (cookie.Expires.Year > 1)
            {
                builder.Append("expires=");
                builder.Append(cookie.Expires.ToString("r", CultureInfo.InvariantCulture));
                builder.Append("; ");
            }

            if (!string.IsNullOrWhiteSpace(cookie.Path))
            {
                builder.Append("path=");
                // Path and domain are HTML-attribute-encoded, unlike the name and value.
                builder.Append(HttpUtility.HtmlAttributeEncode(cookie.Path));
                builder.Append("; ");
            }

            if (cookie.Secure)
            {
                builder.Append("secure; ");
            }

            if (!string.IsNullOrWhiteSpace(cookie.Domain))
            {
                builder.Append("domain=");
                builder.Append(HttpUtility.HtmlAttributeEncode(cookie.Domain));
                builder.Append("; ");
            }

            // Every attribute before HttpOnly ends with "; ", so without HttpOnly the text ends in
            // "; ". For the connection cookie the result is "_GTConnectionId=<id>; path=/;
            // HttpOnly".
            if (cookie.HttpOnly)
            {
                builder.Append("HttpOnly");
            }

            return builder.ToString();
        }
    }
}
