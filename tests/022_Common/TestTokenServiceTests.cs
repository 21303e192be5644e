using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using sytevel.Common.Authorization.Abstractions;
using sytevel.Common.Authorization.Extensions;
using sytevel.Common.Extensions;
using sytevel.Common.Identity.Test;
using sytevel.Common.IdentityServer.Extensions;
using sytevel.Common.IdentityServer.Test;
using sytevel.Common.IdentityServer.Test.Extensions;
using Xunit;
using static sytevel.Common.Authorization.AuthorizationDefaults;

namespace sytevel.Tests.IdentityServer
{
    public class TestTokenServiceTests
    {
        [Fact]
        public void Issues_signed_tokens_for_sample_users_roles_and_impersonation()
        {
            var services = new ServiceCollection().AddLogging().AddHttpContextAccessor()
                .AddTestTokenService(new ConfigurationBuilder().Build()).BuildServiceProvider();
            var tokenService = services.GetRequiredService<ITestTokenService>();

            var token = tokenService.GenerateTestToken("00003", "abc-123");
            new JwtSecurityTokenHandler().ValidateToken(token.RawData, new TokenValidationParameters
            {
                IssuerSigningKey = tokenService.SecurityKey,
                ValidIssuer = tokenService.Issuer,
                ValidAudience = tokenService.Audience
            }, out _);
            Assert.Equal(TestUserDefaults.SubjectUser00003, token.GetSubject());
            Assert.Throws<InvalidOperationException>(() => tokenService.GenerateTestToken("00003", "falsch"));

            var byRoles = tokenService.GenerateTestToken("12345", new[] { "Mailversand" });
            Assert.Equal("12345".ToPseudoGuid().ToString(), byRoles.GetSubject());
            Assert.True(byRoles.IsMemberOfRole(RoleDefaults.Benutzer) && byRoles.IsMemberOfRole("Mailversand"));

            // No user signed in: the impersonated token carries no origin token.
            Assert.False(tokenService.GenerateImpersonatedTestToken("Abrechnungsdienst", "abc-123").HasOriginToken());
            services.SetCurrentUser(TestUserDefaults.SubjectUser00005);
            var impersonated = tokenService.GenerateImpersonatedTestToken("Abrechnungsdienst", "abc-123");
            Assert.Equal("Abrechnungsdienst", impersonated.GetUsername());
            Assert.Equal("00005", impersonated.GetOriginToken().GetUsername());
            Assert.StartsWith("Bearer ey", services.CreateTestCallContext().RequestHeaders.Single().Value);
        }

        [Fact]
        public async Task User_store_finds_users_and_checks_passwords_case_sensitively()
        {
            var store = new TestUserStore(TestUser.GetTestUsers());

            Assert.Equal("00004", (await store.FindBySubjectIdAsync(TestUserDefaults.SubjectUser00004)).Username);
            Assert.False((await store.FindByUsernameAsync("00002")).IsActive);
            Assert.True(await store.ValidateCredentialsAsync("00003", "abc-123"));
            Assert.False(await store.ValidateCredentialsAsync("00003", "ABC-123"));
            Assert.False(await store.ValidateCredentialsAsync("99999", "abc-123"));
        }
    }
}
