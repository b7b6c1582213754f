/*
 * Evaluates a cookie name and returns that cookie's value as a Cell. It searches three places in
 * order: cookies on the outgoing response, Set-Cookie headers already written to the response,
 * then cookies sent with the request. When none of them has the name, an empty Cell is returned.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Node;
using Velvizo.Execution.Running;
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable()]
    internal sealed class WebGetCookie : ICompiledExpression
    {
        /// <summary>
        /// Expression giving the cookie name; its result is cast to string each time Execute runs.
        /// </summary>
        private ICompiledExpression name;

        public ICompiledExpression Name
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return name;
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set 
            {
                name = value;
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public async Task<Cell> Execute( IExecutionContext context )
        {
            var name = await Name.Execute( context );

            return GetCookieValue( GetCookie( ( string )name, context.GetResponse(), context.GetRequest() ) );

        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private Cookie GetCookie( string name, IHttpResponse response, IHttpRequest request )
        {
            // The ?? chain stops at the first non-null hit, so a value set during this request
            // hides the one the browser sent.
            return response.Cookies.Get( name ) ?? GetWrittenCookie( name, response.Headers.Get( "Set-Cookie" ) ) ?? request.Cookies.Get( name );
        }

        /// <summary>
        /// CookieWriter writes Set-Cookie headers (joined by commas when there are several), not
        /// response cookies; the last one of that name wins.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        private static Cookie GetWrittenCookie( string name, string headers )
        {
            Cookie found = null;
            // A null header becomes one empty part that matches nothing. Example: for name "b" and
            // header "a=1; Path=/, b=2", the part " b=2" is trimmed, "b=" is cut off, and the text
            // before any ';' gives "2".
            foreach ( var part in ( headers ?? "" ).Split( ',' ) )
                if ( part.TrimStart().StartsWith( name + "=" ) )
                    found = new Cookie( name, part.TrimStart().Substring( name.Length + 1 ).Split( ';' )[0] );
            return found;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        internal static Cell GetCookieValue( Cookie cookie )
        {
            if ( cookie == null )
                return new Cell();
            
            return ( Cell )cookie.Value;
        }
  
    }
}
