/*
 * Holds the type codes that DBObjectType assigns to the four entities; each entity has its own
 * number.
 */
namespace sytevel.Common.Stammdatendienst.Model
{
    internal static class ObjectTypes
    {
        public const int HPN = 1;
        public const int HPN_SUCHWORT = 2;
        public const int HPN_SUCHWORTMAPPING = 3;
        public const int HPN_SUCHANFRAGE = 4;
    }
}
