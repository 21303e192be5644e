using System;
using sytevel.Common.Enumerations;
using sytevel.Common.Extensions;
using Xunit;

namespace sytevel.Tests.Common
{
    public class EnumExtensionsTests
    {
        [Fact]
        public void Lookup_by_caption_and_value_on_ValueAndCaption_enum()
        {
            Assert.Equal("Baden-Württemberg", Bundesland.Baden_Wuerttemberg.GetEnumCaption());
            Assert.Equal("09", Bundesland.Bayern.GetEnumValue());
            Assert.Equal(Bundesland.Hessen, Bundesland.Keines.GetEnumFromCaption("Hessen"));
            Assert.Equal(Bundesland.Bayern, Bundesland.Keines.GetEnumFromValue("09", Bundesland.Keines));
            Assert.Equal((Enum)Bundesland.Saarland, ((Enum)Bundesland.Keines).GetEnumFromValue("10", Bundesland.Keines));
            Assert.Equal(17, Bundesland.Keines.ToDictionary().Count);
        }

        [Fact]
        public void Unknown_value_returns_the_given_default()
        {
            Assert.Equal(Bundesland.Hessen, Bundesland.Keines.GetEnumFromValue("99", Bundesland.Hessen));
            Assert.Equal((Enum)Bundesland.Hessen, ((Enum)Bundesland.Keines).GetEnumFromValue("99", Bundesland.Hessen));
        }

        [Fact]
        public void Unknown_caption_throws()
        {
            Assert.Throws<ArgumentException>(() => Bundesland.Keines.GetEnumFromCaption("Atlantis"));
        }
    }
}
