using System.Linq;
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Xunit;

namespace TORSATRA.Tests
{
    public class SmokeTests : TestDatabase
    {
        [Fact]
        public void Areas()
        {
            var area = new AreaMgt().Add(new Area { ShortName = "N", FullName = "North" });
            Assert.Contains(new AreaMgt().GetAll(), a => a.FullName == "North");
        }
    }
}
