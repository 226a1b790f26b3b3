// Stand-in for the maker's framework (BelraNo): its web path and query string extensions.
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace BelraNo;

/// <summary>
/// Web 扩展
/// </summary>
public static class WebExtensions
{
    /// <summary>
    /// 转为Web访问路径：反斜杠转为斜杠，连续斜杠合并为一个
    /// </summary>
    public static string ToWebAccessPath(this string path) => Regex.Replace(path.Replace('\\', '/'), "/{2,}", "/");

    /// <summary>
    /// 去掉指定参数后的查询字符串，如 ?a=1&amp;b=2，没有参数时为空
    /// </summary>
    public static string GetQueryString(this HttpRequest request, params string[] names) =>
        QueryString.Create(request.Query.Where(item => !names.Contains(item.Key, StringComparer.OrdinalIgnoreCase))).ToString();
}
