using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder.Internal;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using sytevel.Common.Identity.Test;
using sytevel.Common.IdentityServer.Extensions;
using sytevel.Common.IdentityServer.Test.Extensions;
using sytevel.Common.Logging.Abstractions;
using sytevel.Common.Logging.Extensions;
using Xunit;

namespace sytevel.Tests.Logging
{
    public class NLogSetupTests
    {
        [Fact]
        public void AddNLog_writes_log_file_with_the_context_user()
        {
            var directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Logging:LogLevel:Default"] = "Trace",
                ["NLogSettings:LogDirectory"] = directory
            }).Build();
            var services = new ServiceCollection().AddHttpContextAccessor().AddNLog(configuration)
                .AddTestTokenService(configuration).BuildServiceProvider();
            new ApplicationBuilder(services).UseContextAuthorizationLogging();
            // As the request pipeline does: the current request gets the services.
            services.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = services };
            services.SetCurrentUser(TestUserDefaults.SubjectUser00003);

            services.GetRequiredService<ILogger<NLogSetupTests>>().LogInformation("Hallo {0}", 42);
            services.GetRequiredService<ITraceListener>().WriteLine("Ablaufverfolgung");
            sytevel.Common.Logging.LogManager.Shutdown();

            var text = string.Concat(Directory.GetFiles(directory, "*.log").Select(File.ReadAllText));
            Assert.Contains($"Caller: 00003 ({TestUserDefaults.SubjectUser00003}) |", text);
            Assert.Contains("Hallo 42", text);
            Assert.Contains("Ablaufverfolgung", text);
            // LogManager.Shutdown logs through LogManager.CreateLogger, which AddNLog hands to NLog.
            Assert.Contains("Shutdown LogManager", text);
            Directory.Delete(directory, true);
        }
    }
}
