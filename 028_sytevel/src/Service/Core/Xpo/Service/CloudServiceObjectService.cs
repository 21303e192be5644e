/*
 * An abstract base for services that use cloud services. Its ServiceBehavior attribute makes WCF
 * create one instance per client session, and that instance lives for the session.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.DB;
using System.ServiceModel;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Xpo.Service.Contract;
using NLog;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.Generators;

namespace sytevel.Service.Core.Xpo.Service
{
    /// <summary>
    /// Basisklasse für Services, welche CloudServices im Hintergrund benutzen.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public abstract partial class CloudServiceObjectService : ObjectService, ICloudServiceObjectService
    {
        protected CloudServiceObjectService()
        {

        }
    }
}
