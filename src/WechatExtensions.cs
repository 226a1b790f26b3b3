/*
 * Registers the WeChat API client, the official account token manager and the authorization pieces
 * with dependency injection. AddWechat must be called before any code resolves WechatApiClient or
 * the token manager.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using SKIT.FlurlHttpClient.Wechat.Api;
using SKIT.FlurlHttpClient.Wechat.Api.Models;
using System.Linq;

namespace BelraNo.Extensions.Wecaht;

/// <summary>
/// 微信扩展
/// </summary>
public static class WechatExtensions
{
    /// <summary>
    /// 添加微信服务
    /// </summary>
    /// <param name="services"></param>
    public static void AddWechat(this IServiceCollection services)
    {
        // The client options are read from the WechatApiSettings configuration section.
        var config = MkApp.GetConfig<WechatApiClientOptions>("WechatApiSettings");



        services.AddSingleton<WechatApiClient>(new WechatApiClient(config));

        services.AddSingleton<WechatOfficialAccountAccessTokenManager>();


    }

    /// <summary>
    /// 添加微信公众号授权服务
    /// </summary>
    /// <param name="services"></param>
    public static void AddWechatOfficialAccountAuthService<T>(this IServiceCollection services) where T : class, IWechatOfficialAccountAuthHandler
    {
        services.AddSingleton<IWechatOfficialAccountAuthHandler, T>();

        // Every type in MkApp.EffectiveTypes that derives from the abstract service is registered
        // as a scoped service. With several matches, resolving a single
        // AbsWechatOfficialAccountAuthService returns the last one registered.
        foreach (var type in MkApp.EffectiveTypes.Where(type => type.IsSubclassOf(typeof(AbsWechatOfficialAccountAuthService))))
        {
            services.AddScoped(typeof(AbsWechatOfficialAccountAuthService), type);
        }
    }


    /// <summary>
    /// 添加默认微信公众号授权服务
    /// </summary>
    public static void AddWechatOfficialAccountAuthService(this IServiceCollection services)
    {
        services.AddWechatOfficialAccountAuthService<DefaultWechatOfficialAccountAuthHandler>();
    }
}
