/*
 * Carries an environment record, database specs and a binaries bundle together as one mutable
 * internal result object.
 */
using Velvizo.Database.Impact;
using Velvizo.Database.Structure;

namespace Velvizo.ModelerEngine.Transport
{
    internal sealed class ImpactValidationResult
    {
        public EnvironmentRecord EnvironmentRecord { get; set; }
        public IDatabaseSpecs DatabaseSpecs { get; set; }
        public BinariesBundle Bundle { get; set; }
    }
}
