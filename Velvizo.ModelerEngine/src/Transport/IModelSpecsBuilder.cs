/*
 * A builder with a Build method and an IDatabaseSpecs Specs property.
 */
using Velvizo;
using Velvizo.Database.Structure;

namespace Velvizo.ModelerEngine.Transport {
    internal interface IModelSpecsBuilder {

        void Build();

        IDatabaseSpecs Specs { get; }
        
    }
}
