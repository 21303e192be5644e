/*
 * Extends the object service contract with queries for the environment type, account info by
 * registration, and user info by user name. It also checks membership in one group or in any of
 * several groups.
 */
using System.ServiceModel;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Common.Core.Xpo.Service.Contract
{
    public interface ICloudServiceObjectService : IObjectService
    {
        EnvironmentType GetEnvironmentType();

        IAccountInfo GetAccountInfo(string registration);

        IUserInfo GetUserInfo(string userName);

        bool IsMemberOf(string groupName);

        bool IsMemberOfAny(string[] groupNames);
    }
}
