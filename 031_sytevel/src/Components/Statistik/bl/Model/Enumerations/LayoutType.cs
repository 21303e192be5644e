/*
 * Layout origin: Unknown is the default 0, then Template 1 and User 2.
 */
using sytevel.Common.Attributes;

namespace sytevel.Components.Statistik.bl.Model.Enumerations
{
    public enum LayoutType
    {
        Unknown = 0,

        Template = 1,
        User = 2,
    }
}
