/*
 * Describes a named, typed data-entry step that creates its controller from a DataEntryContext.
 */
using System;

namespace Velvizo.ModelerEngine.Designers.DataEntry {

    public interface IEntryStep {
        
        string Name { get; }

        string Type { get; }

        IEntryStepController GetController(DataEntryContext context);

    }
}
