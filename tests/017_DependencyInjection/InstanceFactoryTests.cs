using System;
using sytevel.Common.DependencyInjection;
using Xunit;

namespace sytevel.Tests.DependencyInjection
{
    public class InstanceFactoryTests
    {
        public class Sample
        {
            public Sample() { Text = "none"; }
            public Sample(string text, int number) { Text = text + number; }
            public string Text { get; }
        }

        public struct Point
        {
            public Point(int x) { X = x; }
            public int X { get; }
        }

        [Fact]
        public void CreateInstance_uses_the_matching_constructor()
        {
            Assert.Equal("none", InstanceFactory.CreateInstance<Sample>().Text);
            Assert.Equal("a1", InstanceFactory.CreateInstance<Sample, string, int>("a", 1).Text);
            Assert.Equal("b2", ((Sample)InstanceFactory.CreateInstance(typeof(Sample), new object[] { "b", 2 })).Text);
        }

        [Fact]
        public void CreateInstance_boxes_value_types()
        {
            Assert.Equal(7, InstanceFactory.CreateInstance<Point, int>(7).X);
            Assert.Equal(8, ((Point)InstanceFactory.CreateInstance(typeof(Point), new object[] { 8 })).X);
        }

        [Fact]
        public void Missing_constructor_throws()
        {
            Assert.Throws<InvalidOperationException>(() => InstanceFactory.CreateInstance<Sample, DateTime>(DateTime.Today));
        }
    }
}
