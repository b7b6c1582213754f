/*
 * Keeps a list of registered object builders and runs one of them against an object record. Each
 * run builds a fresh ObjectBuildContext from the service given at construction and from the
 * package id the parent reports at that moment. Build errors raised by that context are forwarded
 * through the factory's own BuildError event. A builder must be registered before GetFormDesigners
 * is enumerated for it to appear.
 */
using System;
using System.Collections.Generic;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;

namespace Velvizo.ModelerEngine.Designers.Main
{
    //////////////////////////////////////////////////////////////////////////////
    public sealed class DesignFactory
    {
        private readonly IDesignFactoryClient _parent;
        private readonly List<IObjectBuilder> _formDesigners;
        private readonly IService _service;

        //----------------------------------------------------------------------------
        public DesignFactory(IDesignFactoryClient parent, IService service)
        {
            _parent = parent;
            _service = service;
            _formDesigners = new List<IObjectBuilder>();
        }

        //----------------------------------------------------------------------------
        public void RegisterDesigner(IObjectBuilder builder)
        {
            _formDesigners.Add(builder);
        }

        //----------------------------------------------------------------------------
        public IEnumerable<IObjectBuilder> GetFormDesigners()
        {
            // Yields lazily from the live list, in registration order and with any duplicates.
            // Registering a builder while a caller is still enumerating makes the List enumerator
            // throw.
            foreach (var builder in _formDesigners)
                yield return builder;
        }

        //----------------------------------------------------------------------------
        public long Run(IObjectBuilder builder, ObjectRecord record)
        {
            // Read again on every run, so a change of current package in the parent affects the
            // next run.
            long packageId = _parent.GetCurrentPackageId();
            var context = new ObjectBuildContext(new ObjectBuildContext.Parameters
            {
                Service = _service,
                PackageId = packageId,
                ObjectRecord = record,
            });
            context.BuildError += new EventHandler<BuildErrorEventArgs>(Context_BuildError);
            return builder.Run(context);
        }

        //----------------------------------------------------------------------------
        private void Context_BuildError(object sender, BuildErrorEventArgs e)
        {
            // Re-raised with the factory as sender; if nothing is subscribed, the error is not
            // passed on.
            BuildError?.Invoke(this, e);
        }

        //----------------------------------------------------------------------------
        public event EventHandler<BuildErrorEventArgs> BuildError;
    }
}
