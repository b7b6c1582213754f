using System;
using System.ServiceProcess;
using Velvizo;
using Velvizo.ModelerEngine;
using Velvizo.Windows.Server;
using Velvizo.Windows;
using Velvizo.Windows.Host;
using Velvizo.Execution;
using Velvizo.Execution.Services;
using System.Runtime.CompilerServices;

namespace Velvizo.Service.Main
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		static void Main()
		{
            // Any exception from Start is caught here, so the process exits normally instead of
            // crashing.
            try
            {
                Start();
            }
            catch (Exception ex)
            {
                // Environment.StackTrace is the stack at this catch, not where the exception was
                // thrown, and the message and trace are joined with no separator.
                ErrorLogger.Log(ex.Message + "" + Environment.StackTrace);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		static void Start()
        {
            ServiceBase.Run(new VelvizoService());
        }
    }
}
