/*
 * Defines asynchronous user lookup by subject ID or username, plus a credential check that returns
 * a boolean.
 */
using System.Threading.Tasks;

namespace sytevel.Common.Identity.Abstractions
{
    public interface IUserStore
    {

        Task<IUser> FindBySubjectIdAsync(string subjectId);

        Task<IUser> FindByUsernameAsync(string username);

        Task<bool> ValidateCredentialsAsync(string username, string password);
    }
}
