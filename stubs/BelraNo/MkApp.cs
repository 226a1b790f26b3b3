// Stand-in for the maker's framework (BelraNo): the application's static entry to configuration, services and types.
using BelraNo.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BelraNo;

/// <summary>
/// 应用入口
/// </summary>
public static class MkApp
{
    /// <summary>
    /// 应用配置，由宿主在注册服务前设置
    /// </summary>
    public static IConfiguration Configuration { get; set; }

    /// <summary>
    /// 根服务提供器，由宿主在构建应用后设置
    /// </summary>
    public static IServiceProvider ServiceProvider { get; set; }

    /// <summary>
    /// 应用设置
    /// </summary>
    public static AppSettings Settings => GetConfig<AppSettings>("AppSettings");

    /// <summary>
    /// 当前请求上下文
    /// </summary>
    public static HttpContext HttpContext => ServiceProvider?.GetService<IHttpContextAccessor>()?.HttpContext;

    /// <summary>
    /// 应用已加载程序集中的类型
    /// </summary>
    public static IEnumerable<Type> EffectiveTypes => AppDomain.CurrentDomain.GetAssemblies()
        .Where(assembly => !assembly.IsDynamic)
        .SelectMany(assembly =>
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        });

    /// <summary>
    /// 读取配置节
    /// </summary>
    public static T GetConfig<T>(string section) => Configuration.GetSection(section).Get<T>();

    /// <summary>
    /// 从当前请求的服务中获取服务，没有请求时从根服务中获取
    /// </summary>
    public static T GetRequiredService<T>() => (HttpContext?.RequestServices ?? ServiceProvider).GetRequiredService<T>();
}
