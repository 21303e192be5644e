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
        PrePAID = 3
    }
}
