/*
 * Runs a background HTTP server for one bucket and answers every request with a redirect to the
 * target address. Launch must run before StopExecution, because it creates the server and hooks
 * ProcessRequest to it. Debug calls from running code are accepted and discarded. Dispose releases
 * the server and clears the field, so later Dispose calls do nothing.
 */
using System;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Node;
using Velvizo.Execution.Server.Front;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;


namespace  Velvizo.ModelerEngine.Execution
{
    public sealed class Redirector : IBucketRunner, IDebugReceiver, IDisposable
	{
		private readonly IExecutionNode _platform;
		private readonly string _bucket;
		private readonly string _target;
		private readonly string _lowerBucket;
		private readonly int _lenBucket;
		private IHttpServer _server;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Redirector(IExecutionNode platform, string bucket, string target)
		{
			this._platform = platform;
            this._bucket = bucket;
            this._lowerBucket = bucket.ToLower();
            this._lenBucket = _lowerBucket.Length;
			this._target = target;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Launch()
		{
			this._server = this._platform.CreateServer(this._bucket);
			this._server.ProcessRequest += this.ProcessRequest;
			_server.RunBackground();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		 internal void ProcessRequest(object sender, ServerRequestEventArgs e)
		 {
			string dst = this.GetRedirection(e.Context.Request.Url);
			var response = e.Context.Response;
			response.Redirect(dst);
            response.OutputStream.Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal string GetRedirection(Uri source)
		{
			var src = source.OriginalString;
			if (src.ToLower().StartsWith(this._lowerBucket)) {
				return this._target + src.Substring(this._lenBucket);
			}
			return this._target;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void DebugReference(TreeArray tree)
		{
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void DebugValue(Cell value)
		{
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void StopExecution()
		{
		    this._server.Close();
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            if (this._server != null) {
                this._server.Dispose();
                this._server = null;
            }
        }
	}
}
