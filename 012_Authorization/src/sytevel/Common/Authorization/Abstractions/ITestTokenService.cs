using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

namespace sytevel.Common.Authorization.Abstractions;

/// <summary>
/// Groups the key, issuer, audience and signing credentials with token factories, so tests can
/// build tokens from the same values that are exposed to the code checking them.
/// </summary>
public interface ITestTokenService
{
    /// <summary>Returns the <see cref="SecurityKey"/>.</summary>
    SecurityKey SecurityKey { get; }
    /// <summary>Returns the issuer.</summary>
    string Issuer { get; }
    /// <summary>Returns the audience.</summary>
    string Audience { get; }
    /// <summary>Returns the <see cref="SigningCredentials"/>.</summary>
    SigningCredentials SigningCredentials { get; }

    /// <summary>Generates a test <see cref="JwtSecurityToken"/>.</summary>
    JwtSecurityToken GenerateTestToken(string subject);
    /// <summary>Generates a test <see cref="JwtSecurityToken"/>.</summary>
    JwtSecurityToken GenerateTestToken(string username, IEnumerable<string> roles);
    /// <summary>Generates a test <see cref="JwtSecurityToken"/>.</summary>
    JwtSecurityToken GenerateTestToken(string username, string password);
    JwtSecurityToken GenerateImpersonatedTestToken(string username, string password);
}
