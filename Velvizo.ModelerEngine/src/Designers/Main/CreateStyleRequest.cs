/*
 * Holds the package id, name, description and CSS selectors needed to create a style.
 */
using System.Collections.Generic;
using Velvizo.Execution.Server.Css;

namespace Velvizo.ModelerEngine.Designers.Main
{
    //////////////////////////////////////////////////////////////////////////////
    public sealed class CreateStyleRequest
    {
        public long PackageId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<CssSelector> Selectors { get; private set; }

        //----------------------------------------------------------------------------
        public CreateStyleRequest()
        {   
            // The list is created here and its setter is private, so callers add selectors to this
            // list rather than replace it.
            Selectors = new List<CssSelector>();
        }
    }
}
