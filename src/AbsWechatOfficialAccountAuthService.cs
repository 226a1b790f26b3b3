/*
 * Holds the options for WeChat official account web authorization and turns an OAuth2 code into a
 * user for the authorization handler. The default handler reads its virtual properties: the
 * callback URL, the scope choice, the marker argument name, the https override, whether non-WeChat
 * clients may pass, and the authorization center settings. When the handler is not using the
 * center, GetAuthUserInfo exchanges the code for a user. The handler then passes every authorized
 * user to AuthCallbackHandler, which a subclass overrides to act on it.
 */
using Microsoft.AspNetCore.Http;
using BelraNo.Authorization;
using BelraNo.Configuration;
using BelraNo.Logging;
using SKIT.FlurlHttpClient.Wechat.Api;
using SKIT.FlurlHttpClient.Wechat.Api.Models;
using System;
using System.Threading.Tasks;

namespace BelraNo.Extensions.Wecaht;

/// <summary>
/// 微信公众号授权服务抽象类
/// </summary>
public abstract class AbsWechatOfficialAccountAuthService
{
    /// <summary>
    /// 身份验证服务提供器
    /// </summary>
    protected readonly IAuthenticationServiceProvider AuthenticationServiceProvider;


    /// <summary>
    /// 微信授权回调URL
    /// </summary>
    public virtual string WxAuthCallbackUrl { get; set; }

    /// <summary>
    /// 是否显示授权界面
    /// </summary>
    public virtual bool IsDisplayAuthorization { get; set; }


    /// <summary>
    /// 授权返回地址标记,授权成功返回链接地址会添加该参数
    /// </summary>
    public virtual string MarkAuthReturnArgName { get; set; } = "mkwxoar";


    /// <summary>
    /// 代理是否开启了Https
    /// </summary>
    public virtual bool ProxyIsOpenHttps { get; set; } = false;

    /// <summary>
    /// 是否允许非微信客户端访问
    /// </summary>
    public virtual bool IsAllowNonWxClientAccess { get; set; } = true;

    /// <summary>
    /// 是否使用授权中心
    /// </summary>
    public virtual bool UseAuthorizationCenter { get; set; } = true;

    /// <summary>
    /// 授权中心地址
    /// </summary>
    public virtual string AuthorizationCenterUrl { get; set; } = "http://open-api.example/wechat/official-account/auth";

    /// <summary>
    /// 初始化微信公众号授权服务
    /// </summary>
    /// <param name="authenticationServiceProvider"></param>
    protected AbsWechatOfficialAccountAuthService(IAuthenticationServiceProvider authenticationServiceProvider)
    {
        AuthenticationServiceProvider = authenticationServiceProvider;
    }



    /// <summary>
    /// 通过Code获取用户的授权信息
    /// </summary>
    /// <param name="code"></param>
    /// <returns></returns>
    public virtual async Task<WechatOfficialAccountAuthUser> GetAuthUserInfo(string code)
    {
        // The API client comes from the application container rather than the constructor, so
        // AddWechat must have registered it before this method runs.
        var wechatApiClient = MkApp.GetRequiredService<WechatApiClient>();


        var tokenResult = await wechatApiClient.ExecuteSnsOAuth2AccessTokenAsync(new SnsOAuth2AccessTokenRequest()
        {
            Code = code
        });
        if (tokenResult.IsSuccessful())
        {
            var authUserData = new WechatOfficialAccountAuthUser
            {
                OpenId = tokenResult.OpenId
            };

            // IsDisplayAuthorization also makes the handler request the snsapi_userinfo scope,
            // which the profile call needs; without it only OpenId is filled and UnionId, NickName
            // and HeadImgUrl stay null.
            if (IsDisplayAuthorization)
            {
                var userInfoResult = await wechatApiClient.ExecuteSnsUserInfoAsync(new SnsUserInfoRequest()
                {
                    AccessToken = tokenResult.AccessToken,
                    OpenId = tokenResult.OpenId
                });

                if (userInfoResult.IsSuccessful())
                {
                    authUserData.UnionId = userInfoResult.UnionId;
                    authUserData.NickName = userInfoResult.Nickname;
                    authUserData.HeadImgUrl =userInfoResult.HeadImageUrl;
                }
                else
                {
                    Log.Error("授权时获取用户详细信息失败 : " + userInfoResult.ErrorMessage);
                    // A failed profile call throws away the OpenId already obtained and returns
                    // null, which the handler turns into an unauthorized result.
                    return default;
                }
            }
          
            return authUserData;
        }
        else
        {
            Log.Error("授权时获取访问令牌失败 : " + tokenResult.ErrorMessage);
            return default;
        }
    }


    /// <summary>
    /// 授权回调处理器
    /// </summary>
    /// <param name="user"></param>
    /// <param name="httpContext"></param>
    /// <returns></returns>
    public virtual Task AuthCallbackHandler(WechatOfficialAccountAuthUser user, HttpContext httpContext)
    {
        // The base version does nothing; the handler awaits it before redirecting, so an override
        // runs first.
        return Task.CompletedTask;
    }
}
