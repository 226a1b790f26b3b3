/*
 * Binds the WechatAuth configuration section onto the service's own settable properties and, once
 * the base class hands over an authorized WeChat visitor, signs that visitor in with a cookie
 * principal.
 */
using BelraNo.Authorization;
using BelraNo.Extensions.Wecaht;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Example;

/// <summary>
/// 示例微信公众号授权服务：从配置节 WechatAuth 读取设置，授权回调时以 Cookie 登录访客
/// </summary>
public class ExampleAuthService : AbsWechatOfficialAccountAuthService
{
    /// <summary>
    /// 初始化示例授权服务
    /// </summary>
    public ExampleAuthService(IConfiguration configuration, IAuthenticationServiceProvider authenticationServiceProvider = null)
        : base(authenticationServiceProvider)
    {
        // Binding onto this fills only the public settable properties whose names match keys under
        // WechatAuth, such as the UseAuthorizationCenter and IsDisplayAuthorization keys the tests
        // override; absent keys leave the defaults untouched.
        configuration.GetSection("WechatAuth").Bind(this);
    }

    /// <summary>
    /// 授权回调：以 Cookie 登录访客
    /// </summary>
    public override Task AuthCallbackHandler(WechatOfficialAccountAuthUser user, HttpContext httpContext)
    {
        // The OpenId becomes the name identifier that WechatController.Describe prints after
        // openid=.
        var claims = new List<Claim> { new Claim(ClaimTypes.NameIdentifier, user.OpenId) };
        // Under snsapi_base no nickname comes back, so no Name claim is added and Describe prints
        // an empty nickname, as the default-mode tests expect.
        if (!string.IsNullOrEmpty(user.NickName))
        {
            claims.Add(new Claim(ClaimTypes.Name, user.NickName));
        }
        // Giving the identity an authentication type makes it authenticated; SignInAsync writes
        // the cookie that the handler registered in Program.cs reads on later requests.
        var identity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
        return httpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity));
    }
}
