/*
 * Holds STANDORT_DEFAULT_ID, a fixed string that callers can use as a compile-time constant.
 */
namespace sytevel.Common.SYREVAN.Daten
{
    public class Konstanten
    {
        public const string STANDORT_DEFAULT_ID = "XMIG";
    }
}
