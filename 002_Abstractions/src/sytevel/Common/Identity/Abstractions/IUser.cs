/*
 * Exposes a user account through getters: subject ID, username, password, active flag and a claims
 * collection.
 */
using System.Collections.Generic;
using System.Security.Claims;

namespace sytevel.Common.Identity.Abstractions
{
    public interface IUser
    {

        string SubjectId { get; }

        string Username { get; }

        string Password { get; }

        bool IsActive { get; }

        ICollection<Claim> Claims { get; }

    }
}
