/*
 * Runs the Windows platform host as a Windows service. The constructor builds the platform node
 * once and sets the service name and control flags. OnStart creates and opens a VelvizoHost over
 * that platform, and OnStop closes it and drops the reference. Dispose releases any host still
 * held, plus the designer container.
 */
using System.ServiceProcess;
using Velvizo;
using Velvizo.ModelerEngine;
using Velvizo.Windows.Server;
using Velvizo.Windows;
using Velvizo.Windows.Host;
using Velvizo.Execution;
using Velvizo.ModelerEngine.Node;
using System.Runtime.CompilerServices;

namespace Velvizo.Service.Main
{
    public class VelvizoService : ServiceBase
    {
        readonly IPlatformNode _platform;
        VelvizoHost _host = null;
        private System.ComponentModel.IContainer components = null;
        
        #region Services handler
        
        [MethodImpl(MethodImplOptions.NoInlining)]
		public VelvizoService()
		{
            // The field is readonly, so every host built by OnStart shares this one platform
            // object.
            _platform = new WinPlatform();

            ServiceName = "Nodohost";

            CanStop = true;
            CanPauseAndContinue = false;
            AutoLog = true;

            InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnStart(string[] args)
        {
            //Setup the host
            _host = new VelvizoHost(_platform);
            _host.Open();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnStop()
        {
            // _host is null when OnStart failed before building it.
            _host?.Close();
            // Clearing the reference means Dispose skips a host that was already closed.
            _host = null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
			// This handles a host still held when the service is disposed without OnStop having
			// run.
			if (_host != null)
			{
				_host.Dispose();
                _host = null;
			}

			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
        
        #region Component Designer generated code

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            this.ServiceName = "Nodohost";
		}
		#endregion
	}
}
