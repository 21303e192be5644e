using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;

namespace sytevel.Common.Authorization.Client.Abstractions
{
    /// <summary>
    /// Hands out the tokens this client sends with its calls.
    /// </summary>
    public interface IClientAuthorization
    {
        /// <summary>Access token of this client itself.</summary>
        Task<JwtSecurityToken> GetAccessTokenAsync();

        /// <summary>Token of this client that carries the current user's token as origin token.</summary>
        Task<JwtSecurityToken> GetImpersonatedAccessTokenAsync();
    }
}
