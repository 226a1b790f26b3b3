/*
 * Decides for each request whether WeChat authorization lets it through (null), rejects it
 * (UnauthorizedObjectResult) or sends it elsewhere (RedirectResult). There are two ways out to
 * WeChat and two ways back. The handler can redirect to an authorization center, which returns
 * with openid and a t/s signature. It can also redirect straight to WeChat's OAuth2 page, which
 * returns with code and the marker argument. On either return it builds the user, awaits the
 * service's AuthCallbackHandler and redirects back to the current path. Clients whose user agent
 * lacks MicroMessenger are only rejected when IsAllowNonWxClientAccess is false.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using BelraNo.DataEncryption.Extensions;
using SKIT.FlurlHttpClient.Wechat.Api;
using System;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace BelraNo.Extensions.Wecaht;

/// <summary>
/// 默认微信公众号授权处理程序
/// </summary>
public class DefaultWechatOfficialAccountAuthHandler : IWechatOfficialAccountAuthHandler
{
    /// <summary>
    /// 授权
    /// </summary>
    /// <param name="context"></param>
    /// <param name="authService"></param>
    /// <returns></returns>
    public async Task<IActionResult> Authorization(DefaultHttpContext context, AbsWechatOfficialAccountAuthService authService = null)
    {
        // A null Identity also makes this comparison false, so authenticated users and requests
        // without an identity both skip to the final null, which callers treat as letting the
        // request through.
        if (context.User.Identity?.IsAuthenticated == false)
        {

            var requestQuery = context.HttpContext.Request.Query;


            var isWx = context.HttpContext.Request.Headers.UserAgent.ToString().Contains("MicroMessenger");


            // A service passed in by the caller wins; otherwise the scoped one from the request
            // container is used, and if none is registered the request is rejected.
            authService ??= context.HttpContext.RequestServices.GetService<AbsWechatOfficialAccountAuthService>();

            if (authService == null)
            {
                return new UnauthorizedObjectResult("微信授权失败！未配置微信授权服务类");
            }

            var markArgName = authService.MarkAuthReturnArgName;

            // ProxyIsOpenHttps forces https in generated URLs for apps that see plain http behind
            // a proxy.
            var host = $"{(authService.ProxyIsOpenHttps ? "https" : context.HttpContext.Request.Scheme)}://{context.HttpContext.Request.Host}";

            var curAccessPath = host + $"/{context.HttpContext.Request.Path}".ToWebAccessPath();

            // An openid with no code marks the return from the authorization center, so the
            // parameters must carry the t/s pair that the branch below appends to the default
            // callback URL.
            if (requestQuery.ContainsKey("openid")
                    && !requestQuery.ContainsKey("code")
            )
            {
                if (!requestQuery.ContainsKey("t")
                        || !requestQuery.ContainsKey("s"))
                {
                    return new UnauthorizedObjectResult("非法请求:缺少签名");

                }

                // The signature is the MD5 of the timestamp followed by the app key. This is the
                // same recipe used for the default callback URL below, so a URL built there passes
                // this check.
                var sign = $"{requestQuery["t"]}{MkApp.Settings.AppKey}".ToMD5Encrypt(false, false);
                if (requestQuery["s"] != sign)
                {
                    return new UnauthorizedObjectResult("非法请求:签名错误");


                }

                var timeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // Example: t=1000 and a current time of 1045 give 45 seconds. That is accepted
                // with the userinfo scope (limit 60) but rejected with the base scope (limit 10).
                // A non-numeric t makes long.Parse throw.
                long timeDifference = timeStamp - long.Parse(requestQuery["t"].ToString());

                if (timeDifference > (authService.IsDisplayAuthorization ? 60 : 10))
                {
                    return new UnauthorizedObjectResult("非法请求:签名过期");
                }



                //这里表示微信授权后的回调
                WechatOfficialAccountAuthUser userData = new WechatOfficialAccountAuthUser()
                {
                    OpenId = requestQuery["openid"].ToString(),
                    UnionId = requestQuery["unionid"].ToString(),
                    NickName = requestQuery["nickname"].ToString(),
                    HeadImgUrl = requestQuery["headimgurl"].ToString(),
                };


                await authService.AuthCallbackHandler(userData, context.HttpContext);

                // The redirect goes back to the current path with the query string that
                // GetQueryString returns for the authorization parameter names.
                var queryString = context.HttpContext.Request.GetQueryString("openid", "unionid", "nickname", "headimgurl", markArgName, "t", "s");
                return new RedirectResult(curAccessPath + queryString);
            }
            else
            {
                if (isWx)
                {
                    var defaultQueryString = MkApp.HttpContext?.Request.QueryString.ToString();
                    var defaultWxAuthCallbackUrl = curAccessPath
                                        + (string.IsNullOrEmpty(defaultQueryString)
                                            ? "?" + markArgName
                                            : defaultQueryString + "&" + markArgName);


                    var timeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    var sign = $"{timeStamp}{MkApp.Settings.AppKey}".ToMD5Encrypt(false, false);

                    defaultWxAuthCallbackUrl = $"{defaultWxAuthCallbackUrl}&t={timeStamp}&s={sign}";


                    var wxAuthCallbackUrl = authService.WxAuthCallbackUrl;
                    if (!string.IsNullOrEmpty(wxAuthCallbackUrl))

                        wxAuthCallbackUrl = wxAuthCallbackUrl.StartsWith("http://", true, null)
                                || wxAuthCallbackUrl.StartsWith("https://", true, null)
                        ? wxAuthCallbackUrl
                        : host + $"/{wxAuthCallbackUrl}".ToWebAccessPath();

                    wxAuthCallbackUrl = !string.IsNullOrEmpty(wxAuthCallbackUrl)
                                        ? wxAuthCallbackUrl
                                        : defaultWxAuthCallbackUrl;

                    // snsapi_userinfo is needed for the profile fields that GetAuthUserInfo
                    // fetches; snsapi_base yields only the openid.
                    var scope = authService.IsDisplayAuthorization ? "snsapi_userinfo" : "snsapi_base";

                    if (authService.UseAuthorizationCenter)
                    {
                        // The callback URL is URL-encoded because it carries its own query string
                        // inside the redirect_uri parameter.
                        string redirectUrl = $"{authService.AuthorizationCenterUrl}?scope={scope}&redirect_uri={System.Web.HttpUtility.UrlEncode(wxAuthCallbackUrl, Encoding.UTF8)}";

                        return new RedirectResult(redirectUrl);
                    }
                    else
                    {

                        // Requiring both code and the marker argument tells WeChat's return apart
                        // from a first visit; a request with only one of them is sent to WeChat
                        // again.
                        if (requestQuery.ContainsKey("code") && requestQuery.ContainsKey(markArgName))
                        {
                            var code = requestQuery["code"].ToString();

                            var userData = await authService.GetAuthUserInfo(code);

                            if (userData != null)
                            {
                                await authService.AuthCallbackHandler(userData, context.HttpContext);

                                var queryString = context.HttpContext.Request.GetQueryString("state", "code", markArgName, "t", "s");
                                return new RedirectResult(curAccessPath + queryString);
                            }
                            else
                            {
                                return new UnauthorizedObjectResult("微信授权失败");
                            }
                        }
                        else
                        {
                            var wechatApiClient = context.HttpContext.RequestServices.GetRequiredService<WechatApiClient>();

                            // The client builds WeChat's OAuth2 authorize URL from the callback
                            // URL and scope, and WeChat later comes back with code appended.
                            return new RedirectResult(wechatApiClient.GenerateParameterizedUrlForConnectOAuth2Authorize(wxAuthCallbackUrl, scope));
                        }
                    }

                }
                else
                {
                    // When non-WeChat clients are allowed, execution falls through to the null
                    // result and the request proceeds unauthorized.
                    if (!authService.IsAllowNonWxClientAccess)
                    {
                        return new UnauthorizedObjectResult("请在微信客户端打开链接");

                    }
                }
            }
        }

        return default;
    }
}
