/*
 * Runs the WeChat authorization handler in front of a minimal API endpoint. It converts the
 * handler's MVC results into endpoint results, and any other outcome, including null, invokes the
 * endpoint.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using SKIT.FlurlHttpClient.Wechat.Api;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace BelraNo.Extensions.Wecaht;

/// <summary>
/// 微信公众号授权——端点过滤器
/// </summary>
public class WechatOfficialAccountAuthEndpointFilter : IEndpointFilter
{
    public async ValueTask<object> InvokeAsync(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
    {
        var wechatOfficialAccountAuth = context.HttpContext.RequestServices.GetRequiredService<IWechatOfficialAccountAuthHandler>();
        var result = await wechatOfficialAccountAuth.Authorization((DefaultHttpContext)context.HttpContext);

        switch (result)
        {
            case UnauthorizedObjectResult unauthorizedObjectResult:

                var thisAssembly = typeof(DefaultWechatOfficialAccountAuthHandler).Assembly;
                // The tip page is an embedded resource named after this assembly. Its {{msg}}
                // placeholder is replaced with the rejection message.
                var tipPageResourceName = thisAssembly.GetName().Name + ".Assets.WeChatAuthTip.html";

                await using (var stream = thisAssembly.GetManifestResourceStream(tipPageResourceName))
                {
                    if (stream != null)
                    {
                        StreamReader reader = new StreamReader(stream);
                        var html = await reader.ReadToEndAsync();
                        return Results.Content(html.Replace("{{msg}}", unauthorizedObjectResult.Value.ToString()), "text/html", Encoding.UTF8);
                    }
                    else
                    {
                        // Without the embedded page, the message is sent as plain text with the
                        // 401 status from the result; the page branch does not set a status code.
                        context.HttpContext.Response.StatusCode = unauthorizedObjectResult.StatusCode.Value;
                        return Results.Content(unauthorizedObjectResult.Value.ToString(), "text/plain", Encoding.UTF8);
                    }
                }
            case RedirectResult redirectResult:
                return Results.Redirect(redirectResult.Url);
            default:
                // Null and any result type not matched above let the endpoint run.
                return await next(context);
        }
    }
}
