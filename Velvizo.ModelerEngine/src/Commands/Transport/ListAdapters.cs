/*
 * Fills its response with the adapter options that DatabaseManager reports for the platform node
 * and marks the result successful.
 */
using Velvizo.CommonUI;
using Velvizo.Database.Manager;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Node;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Transport
{
	public sealed class ListAdapters : ICommand
	{
		/// <summary>
		/// Created once per command, so running Execute again overwrites Adapters on the same
		/// response object.
		/// </summary>
		private ResponseInfo _response = new ResponseInfo();
        private readonly IPlatformNode _node;

        public ResponseInfo Response { [MethodImpl(MethodImplOptions.NoInlining)] get { return _response; } [MethodImpl(MethodImplOptions.NoInlining)] private set { _response = value; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ListAdapters(IPlatformNode node)
        {
            _node = node;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute()
        {
            // The node is cast to ICommonNode, so a node that does not implement that interface
            // throws InvalidCastException here and Success is never set.
            Response.Adapters = DatabaseManager.ListAdapters((ICommonNode)_node);
            Response.Success = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IResponse GetResponse()
        {
            return Response;
        }

        /// <summary>
        /// This command never sets UserErrorMessage, so failures surface only as exceptions from
        /// Execute.
        /// </summary>
        public sealed class ResponseInfo : IResponse
		{
            private List<AdapterOption> _adapters;
            private bool _success;
            private string _userErrorMessage;

            public List<AdapterOption> Adapters { [MethodImpl(MethodImplOptions.NoInlining)] get { return _adapters; } [MethodImpl(MethodImplOptions.NoInlining)] set { _adapters = value; } }
            public bool Success { [MethodImpl(MethodImplOptions.NoInlining)] get { return _success; } [MethodImpl(MethodImplOptions.NoInlining)] set { _success = value; } }
            public string UserErrorMessage { [MethodImpl(MethodImplOptions.NoInlining)] get { return _userErrorMessage; } [MethodImpl(MethodImplOptions.NoInlining)] set { _userErrorMessage = value; } }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ResponseInfo()
            {
            }
        }
    }
}
