/*
 * Carries a build error's title and message; DesignFactory receives these from an object build
 * context and re-raises them to its own subscribers.
 */
using System;

namespace Velvizo.ModelerEngine.Designers.Main
{
    //////////////////////////////////////////////////////////////////////////////
    public class BuildErrorEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }

        //----------------------------------------------------------------------------
        public BuildErrorEventArgs()
        {
        }
    }
}
