using sytevel.Core.bl.XPO.TZalravia.Attributes;
using Xunit;

namespace sytevel.Tests.TZalravia.Part1
{
    public class DataLayerTests
    {
        /// <summary>
        /// The data layer's class registry (GetClassType/GetObjectType) keys the entity classes by
        /// the object type their class ID gives in base 36; the class ID column holds 8 characters.
        /// </summary>
        [Theory]
        [InlineData("CS1", 16561)]
        [InlineData("PFL1", 1186597)]
        [InlineData("1111", 47989)]
        public void Class_IDs_are_the_object_types_in_base_36(string classID, int objectType)
        {
            Assert.Equal(objectType, DBObjectTypeAttribute.GetObjectTypeByClassID(classID));
            Assert.Equal(classID.PadLeft(8, '0'), DBObjectTypeAttribute.GetClassIDByObjectType(objectType));
        }
    }
}
