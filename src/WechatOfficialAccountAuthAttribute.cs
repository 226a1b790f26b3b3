/*
 * Applied to controllers or actions, it runs the registered WeChat authorization handler before
 * the action. Any non-null result replaces the action's response; null lets the action run.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace BelraNo.Extensions.Wecaht;

/// <summary>
/// 微信公众号授权特性
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class WechatOfficialAccountAuthAttribute : Attribute, IAsyncAuthorizationFilter
{
    public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {

        var wechatOfficialAccountAuth = context.HttpContext.RequestServices.GetRequiredService<IWechatOfficialAccountAuthHandler>();
        // The cast throws InvalidCastException if the request's HttpContext is not a
        // DefaultHttpContext.
        var result = await wechatOfficialAccountAuth.Authorization((DefaultHttpContext)context.HttpContext);
        if (result != null)
        {
            context.Result = result;
        }


    }
}
