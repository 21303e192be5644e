using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.DirectoryServices;
using sytevel.Service.Core.CloudService;

namespace sytevel.Service.Core.Xpo.Service
{
    public abstract partial class CloudServiceObjectService
    {
        public EnvironmentType GetEnvironmentType()
        {
            return CurrentEnvironment.EnvironmentType;
        }

        public IAccountInfo GetAccountInfo(string registration)
        {
            return CurrentEnvironment.GetAccountInfo(registration);
        }

        public IUserInfo GetUserInfo(string userName)
        {
            return CurrentUserInfo.GetUserInfo(userName);
        }

        /// <summary>
        /// Membership of the session's login in the group of the cloud domain.
        /// </summary>
        public bool IsMemberOf(string groupName)
        {
            return ActiveDirectoryHelper.IsMemberOf(CurrentEnvironment.GetDomainName(), Login, groupName);
        }

        public bool IsMemberOfAny(string[] groupNames)
        {
            return ActiveDirectoryHelper.IsMemberOfAny(CurrentEnvironment.GetDomainName(), Login, groupNames);
        }
    }
}
