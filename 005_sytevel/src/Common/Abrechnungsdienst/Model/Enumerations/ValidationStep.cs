/*
 * Int-backed validation step selector; zero, the enum default, is All.
 */
using sytevel.Common.Attributes;
using sytevel.Common.Extensions;
namespace sytevel.Common.Abrechnungsdienst.Model.Enumerations
{
    public enum ValidationStep:int
    {
        All = 0,
        V1 = 1,
        V2 = 2,
    }
}
