/*
 * Advantage server kinds, starting at 1, each tagged with a value string and a readable caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Service.Core.Xpo.Ads.Enumerations
{
    public enum AdsServerType
    {
        [ValueAndCaption("LOCAL",      "Advantage Local Server")]  LOCAL = 1,
        [ValueAndCaption("REMOTE",     "Advantage Remote Server")] REMOTE,
        [ValueAndCaption("LOCAL+REMOTE",  "Advantage Local + Remote Server")] LOCAL_REMOTE
    }
}
