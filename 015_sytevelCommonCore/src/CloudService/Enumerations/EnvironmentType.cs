using sytevel.Common.Attributes;
using sytevel.Common.Core.CloudService.Interfaces;

namespace sytevel.Common.Core.CloudService.Enumerations
{
    /// <summary>
    /// The first attribute argument is the code stored in the licence, the second is the display
    /// caption.
    /// </summary>
    public enum EnvironmentType
    {
        [ValueAndCaptionAttribute("", "")]
        None = 0,

        [ValueAndCaptionAttribute("FLAT", "Cloud-Service")]
        CloudService = 1,

        [ValueAndCaptionAttribute("PAYONCE", "PayONCE")]
        PayONCE = 2,

        /// <summary>
        /// The code and caption do not follow the member name; they match it only through this
        /// attribute.
        /// </summary>
        [ValueAndCaptionAttribute("WINDOT", "Viewer")]
        PrePAID = 3,

        // The environments below are named by callers that branch on them; no licence code stands
        // for them, so the environment read from the MODEL setting is never one of them.
        Testing = 4,
        Production = 5,
        Local = 6,
        Development = 7,
        Mobile = 8,
        Market = 9,
        GermanHosting = 10,
        Customer = 11,
        Agent = 12,
        SFTLOCAL = 13
    }
}
