using Microsoft.AspNetCore.Http;
using NLog;
using NLog.LayoutRenderers;
using System.Text;
using sytevel.Common.Logging.Extensions;

namespace sytevel.Common.Logging.Renderer
{
    /// <summary>
    ///     <a href="https://github.com/NLog/NLog/wiki/ASP.NET-Core-Context-Layout-Renderer">Sample rendering the current
    ///     username of a . NET Core application</a>
    /// </summary>
    [LayoutRenderer("ContextUserName")]
    public class ContextUserNameLayoutRenderer : LayoutRenderer
    {
        /// <summary>
        /// "Caller: Not available" appears only when no accessor can be resolved.
        /// </summary>
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            var accesor = ServiceLocator.ServiceProvider?.GetService<IHttpContextAccessor>();
            if (accesor != null)
            {
                // Note: User.Identity.Name will always be empty for JWT Tokens (Claim is "Name", not "sub")
                var username = accesor.GetJwtSecurityToken()?.GetUsername();
                // When an accessor exists but there is no token or no username, nothing at all is
                // rendered.
                if (!string.IsNullOrEmpty(username) && builder != null)
                {
                    builder.Append($"Caller: {username}");
                    return;
                }
            }
            else
            {
                builder?.Append("Caller: Not available");
            }
        }
    }
}
