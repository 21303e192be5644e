using Xunit;

namespace sytevel.Tests.Smoke
{
    public class BuildTests
    {
        [Fact]
        public void TestAssemblyLoads() => Assert.Equal("sytevel.Tests", typeof(BuildTests).Assembly.GetName().Name);
    }
}
