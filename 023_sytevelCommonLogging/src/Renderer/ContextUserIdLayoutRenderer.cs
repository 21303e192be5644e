/*
 * Renders the subject of the current request's bearer JWT for ${ContextUserId}, as used by
 * TraceLayout.
 */
using Microsoft.AspNetCore.Http;
using NLog;
using NLog.LayoutRenderers;
using sytevel.Common.Logging.Extensions;
using System.Text;

namespace sytevel.Common.Logging.Renderer
{
    [LayoutRenderer("ContextUserId")]
    public class ContextUserIdLayoutRenderer : LayoutRenderer
    {
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            // Any null step leaves the output empty: ServiceLocator not initialized, no request,
            // or no readable token.
            var userId = ServiceLocator.ServiceProvider?.GetService<IHttpContextAccessor>()?
                .GetJwtSecurityToken()?.GetSubject();

            if (!string.IsNullOrEmpty(userId))
            {
                builder?.Append(userId);
            }
        }
    }
}
