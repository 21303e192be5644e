/*
 * Serves as an in-memory IUserStore over a user sequence given at construction. Lookups use
 * case-sensitive ==, take the first match and return null when none matches, unlike the
 * case-insensitive matching in TestTokenService. ValidateCredentialsAsync builds on
 * FindByUsernameAsync and checks the password against the found user.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using sytevel.Common.Identity.Abstractions;

namespace sytevel.Common.IdentityServer.Test
{
    public class TestUserStore : IUserStore
    {
        private readonly IEnumerable<IUser> _users;

        public TestUserStore(IEnumerable<IUser> users)
        {
            _users = users;
        }

        public Task<IUser> FindBySubjectIdAsync(string subjectId)
        {
            return Task.FromResult(_users.FirstOrDefault(u => u.SubjectId == subjectId));
        }

        public Task<IUser> FindByUsernameAsync(string username)
        {
            return Task.FromResult(_users.FirstOrDefault(u => u.Username == username));
        }

        public async Task<bool> ValidateCredentialsAsync(string username, string password)
        {
            var user = await FindByUsernameAsync(username).ConfigureAwait(false);

            if (user != null)
            {
                // A blank stored password accepts only a blank input; otherwise the comparison is
                // case-sensitive, so "ABC-123" does not match "abc-123".
                if (string.IsNullOrWhiteSpace(user.Password) && string.IsNullOrWhiteSpace(password))
                    return true;

                return user.Password.Equals(password);
            }

            // An unknown username gives false without checking the password.
            return false;
        }
    }
}
