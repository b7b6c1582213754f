using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using System.Runtime.CompilerServices;

namespace Velvizo.Service.Main {
    /// <summary>
    /// RunInstaller(true) lets installutil find this class by reflection and run the three
    /// installers it adds when the service is installed or removed.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class VelvizoServiceInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public VelvizoServiceInstaller()
		{
			InitializeComponent();

            // Create new instance of ServiceProcessInstaller
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();				
            // Set  service Account Type
            processInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;	
            // LocalSystem takes no credentials, so Username and Password stay null and
            // installation does not prompt for an account.
            processInstaller.Username = null; 
            processInstaller.Password = null;	
            // Create new instance of ServiceInstaller
            ServiceInstaller serviceInstaller = new ServiceInstaller();
            // Set Service name as shown in Services 
            serviceInstaller.DisplayName = "Nodohost";
            // With DelayedAutoStart false, the Automatic start type below starts the service
            // during boot rather than after the delayed-start pause.
            serviceInstaller.DelayedAutoStart = false;
            serviceInstaller.Description = "Autoprogrammer";
            // This name must match the ServiceName set in VelvizoService, or the service
            // control manager cannot pair the installed service with the running one.
            serviceInstaller.ServiceName = "Nodohost";
            serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // Create new instance of EventLogInstaller
            EventLogInstaller eventLogInstaller = new EventLogInstaller();
            eventLogInstaller.Source = "Nodohost";


            // On uninstall these installers are rolled back in reverse order, so the event log
            // source is removed first.
            this.Installers.Add(processInstaller);
            this.Installers.Add(serviceInstaller);
            this.Installers.Add(eventLogInstaller);
		}


        #region Dispose components

        [MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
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
		}

		#endregion
	}
}
