/*
 * Test helpers that resolve IHttpContextAccessor and ITestTokenService from a service provider.
 * SetCurrentUser creates a test JWT and stores it on the current HTTP context through
 * SetJwtSecurityToken. CreateTestCallContext reads that stored token back and wraps it in a gRPC
 * CallContext, so SetCurrentUser has to run first on the same provider.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using Grpc.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using sytevel.Common.Authorization.Abstractions;
using sytevel.Common.Authorization.Extensions;
using ProtoBuf.Grpc;

namespace sytevel.Common.IdentityServer.Extensions
{
    public static class ServiceProviderExtensions
    {
        public static void SetCurrentUser(this IServiceProvider serviceProvider, string subject)
        {
            var httpContextAccessor = serviceProvider.GetRequiredService<IHttpContextAccessor>();
            var tokenService = serviceProvider.GetRequiredService<ITestTokenService>();

            httpContextAccessor.SetJwtSecurityToken(tokenService.GenerateTestToken(subject));
        }

        /// <summary>
        /// Delegates to GenerateTestToken(username, roles), which throws ArgumentNullException for
        /// a null or empty username before anything is stored.
        /// </summary>
        public static void SetCurrentUser(this IServiceProvider serviceProvider, string username, IEnumerable<string> roles)
        {
            var httpContextAccessor = serviceProvider.GetRequiredService<IHttpContextAccessor>();
            var tokenService = serviceProvider.GetRequiredService<ITestTokenService>();

            httpContextAccessor.SetJwtSecurityToken(tokenService.GenerateTestToken(username, roles));
        }

        public static CallContext CreateTestCallContext(this IServiceProvider serviceProvider)
        {
            var token = serviceProvider.GetRequiredService<IHttpContextAccessor>().GetJwtSecurityToken();

            var context = new CallContext(new CallOptions(new Grpc.Core.Metadata()));
            // RawData is the compact serialized JWT, so the header value is "Bearer " followed by
            // the token exactly as signed.
            context.RequestHeaders.Add(new Grpc.Core.Metadata.Entry("Authorization", "Bearer " + token.RawData));

            return context;
        }
    }
}
