/*
 * Supplies the XPO data layer that the KTR302 queries run against. GetKTR302DataLayer logs the
 * data source and server type at debug level. It then passes them to
 * AdsDataLayerCacheHelper.GetDataLayer, together with the description text of the
 * AdsTableArenaFiles.KTR302 enum value and the auto-create option, and returns that result
 * unchanged. The default SchemaAlreadyExists means callers that pass no option do not ask XPO to
 * create or alter the schema.
 */
using DevExpress.Xpo.DB;
using NLog;
using sytevel.Core.bl.XPO.Buildin.DialogKeyTable;
using sytevel.Core.bl.XPO.KTR302.Database;
using sytevel.Common.Extensions;
using sytevel.Service.Core.Xpo.Ads;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using sytevel.Service.Core.Xpo.Ads.Helper;

namespace sytevel.Core.bl.XPO.KTR302.Database
{
    /// <summary>
    /// Erzeugt DataLayer für KTR302
    /// </summary>
    public class KTR302ConnectionHelper
    {
        /// <summary>
        /// Erzeugt einen neuen DataLayer
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="serverType"></param>
        /// <param name="autoCreateOption"></param>
        /// <returns></returns>
        public static AdsDataLayer GetKTR302DataLayer(string dataSource, AdsServerType serverType, AutoCreateOption autoCreateOption = AutoCreateOption.SchemaAlreadyExists)
        {
            logger.Debug("GetKTR302DataLayer (dataSource: '{0}', serverType: '{1}')", dataSource, serverType);
            return AdsDataLayerCacheHelper.GetDataLayer(
                dataSource,
                serverType,
                AdsTableArenaFiles.KTR302.ToEnumDescription(),
                autoCreateOption);
        }

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    }
}
