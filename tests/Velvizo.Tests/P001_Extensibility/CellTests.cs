using System;
using Velvizo.Extensibility.Operation;
using Xunit;

namespace Velvizo.Tests.P001_Extensibility
{
    public class CellTests
    {
        [Fact]
        public void NullAndNoneAreEqualAndSortFirst()
        {
            Cell none = new Cell();
            Assert.True(none == null);
            Assert.True(null == none);
            Assert.Equal(0, none.CompareTo(null));
            Assert.True(none < (Cell)0);
            Assert.Equal(none.GetHashCode(), new Cell().GetHashCode());
        }
    }
}
