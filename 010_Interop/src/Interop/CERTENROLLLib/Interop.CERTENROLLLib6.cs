/*
 * Algorithm lookup flags; CreateRequest passes AlgorithmFlagsNone, value 0, when resolving the
 * hash name.
 */
using System.Runtime.InteropServices;

namespace Interop.CERTENROLLLib
{
    [TypeIdentifier("728AB348-217D-11DA-B2A4-000E7BBB2B09", "Interop.CERTENROLLLib.AlgorithmFlags")]
    public enum AlgorithmFlags
    {
        AlgorithmFlagsNone,
        AlgorithmFlagsWrap
    }
}
