using System.Linq;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    [Collection(nameof(ModelerCollection))]
    public class SolutionTests
    {
        readonly ModelerFixture _f;
        public SolutionTests(ModelerFixture f) { _f = f; }

        [Fact]
        public void CreatedSolutionIsListed()
        {
            var list = _f.Run(_f.Service.CommandFactory.ListSolutions());
            Assert.Contains(list.Response.Results, s => s.Name == _f.SolutionName && s.Id == _f.SolutionId);
        }
    }
}
