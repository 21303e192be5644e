// Stand-in for Advantage.Data.Provider.AdsDataAdapter: the framework's data adapter over an
// AdsCommand (FillSchema/Fill read the command's rows).
using System.Data.Common;

namespace Advantage.Data.Provider
{
    public class AdsDataAdapter : DbDataAdapter
    {
        public AdsDataAdapter(AdsCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
