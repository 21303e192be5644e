using System;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using sytevel.Common.Authorization.Abstractions;
using sytevel.Common.Authorization.Extensions;
using sytevel.Common.Identity.Test;
using sytevel.Common.IdentityServer.Test.Extensions;
using Xunit;
using static sytevel.Common.Authorization.AuthorizationDefaults;

namespace sytevel.Tests.Authorization
{
    public class HttpContextJwtTests
    {
        [Fact]
        public void Token_set_into_the_HttpContext_is_read_back_with_its_claims()
        {
            var services = new ServiceCollection().AddLogging().AddHttpContextAccessor()
                .AddTestTokenService(new ConfigurationBuilder().Build()).BuildServiceProvider();
            var accessor = services.GetRequiredService<IHttpContextAccessor>();
            var token = services.GetRequiredService<ITestTokenService>().GenerateTestToken(TestUserDefaults.SubjectUser00004);

            accessor.SetJwtSecurityToken(token);

            Assert.Equal(token.RawData, accessor.GetJwtSecurityToken().RawData);
            Assert.Equal(TestUserDefaults.SubjectUser00004, accessor.GetSubject());
            Assert.Equal(TestUserDefaults.SubjectUser00004, accessor.GetMandantId());
            Assert.Equal("00004", accessor.GetUserName());
            Assert.Equal("00004", accessor.GetMandantNr());
            Assert.Equal(new Guid(TestUserDefaults.SubjectUser00004), services.GetCurrentUserId());
            Assert.True(accessor.IsMemberOf(RoleDefaults.Betriebsleiter.ToString()));
            Assert.False(accessor.IsMemberOf(RoleDefaults.Administratoren.ToString()));
        }
    }
}
