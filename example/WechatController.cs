using BelraNo.Extensions.Wecaht;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace Example;

/// <summary>
/// 示例控制器：由 [WechatOfficialAccountAuth] 保护
/// </summary>
public class WechatController : ControllerBase
{
    /// <summary>
    /// 已登录访客的 OpenId 与昵称
    /// </summary>
    [WechatOfficialAccountAuth]
    [HttpGet("/mvc")]
    public string Me() => Describe(User);

    /// <summary>
    /// 访客的 OpenId 与昵称
    /// </summary>
    public static string Describe(ClaimsPrincipal user) =>
        $"openid={user.FindFirstValue(ClaimTypes.NameIdentifier)} nickname={user.FindFirstValue(ClaimTypes.Name)}";
}
