// Stand-in for SKIT.FlurlHttpClient.Wechat.Api (not served here): the WeChat API client, with the calls this library makes,
// each a real HTTP GET on Endpoint at WeChat's path.
using SKIT.FlurlHttpClient.Wechat.Api.Models;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace SKIT.FlurlHttpClient.Wechat.Api;

/// <summary>
/// 微信API客户端配置
/// </summary>
public class WechatApiClientOptions
{
    /// <summary>
    /// 公众号AppId
    /// </summary>
    public string AppId { get; set; }

    /// <summary>
    /// 公众号AppSecret
    /// </summary>
    public string AppSecret { get; set; }

    /// <summary>
    /// 微信API基础地址
    /// </summary>
    public string Endpoint { get; set; }
}

/// <summary>
/// 微信API客户端
/// </summary>
public class WechatApiClient
{
    private readonly WechatApiClientOptions _options;
    private readonly HttpClient _httpClient = new HttpClient();

    /// <summary>
    /// 初始化微信API客户端
    /// </summary>
    public WechatApiClient(WechatApiClientOptions options)
    {
        _options = options;
    }

    /// <summary>
    /// 获取访问令牌
    /// </summary>
    public Task<CgibinTokenResponse> ExecuteCgibinTokenAsync(CgibinTokenRequest request) =>
        GetAsync<CgibinTokenResponse>("/cgi-bin/token", ("grant_type", request.GrantType), ("appid", _options.AppId), ("secret", _options.AppSecret));

    /// <summary>
    /// 获取Ticket
    /// </summary>
    public Task<CgibinTicketGetTicketResponse> ExecuteCgibinTicketGetTicketAsync(CgibinTicketGetTicketRequest request) =>
        GetAsync<CgibinTicketGetTicketResponse>("/cgi-bin/ticket/getticket", ("access_token", request.AccessToken), ("type", request.Type));

    /// <summary>
    /// 通过Code获取网页授权访问令牌
    /// </summary>
    public Task<SnsOAuth2AccessTokenResponse> ExecuteSnsOAuth2AccessTokenAsync(SnsOAuth2AccessTokenRequest request) =>
        GetAsync<SnsOAuth2AccessTokenResponse>("/sns/oauth2/access_token", ("appid", _options.AppId), ("secret", _options.AppSecret), ("code", request.Code), ("grant_type", "authorization_code"));

    /// <summary>
    /// 获取授权用户信息
    /// </summary>
    public Task<SnsUserInfoResponse> ExecuteSnsUserInfoAsync(SnsUserInfoRequest request) =>
        GetAsync<SnsUserInfoResponse>("/sns/userinfo", ("access_token", request.AccessToken), ("openid", request.OpenId));

    /// <summary>
    /// 生成网页授权地址
    /// </summary>
    public string GenerateParameterizedUrlForConnectOAuth2Authorize(string redirectUrl, string scope) =>
        BuildUrl("/connect/oauth2/authorize", ("appid", _options.AppId), ("redirect_uri", redirectUrl), ("response_type", "code"), ("scope", scope));

    private string BuildUrl(string path, params (string Name, string Value)[] query) =>
        _options.Endpoint.TrimEnd('/') + path + "?" + string.Join("&", query.Select(item => item.Name + "=" + Uri.EscapeDataString(item.Value ?? "")));

    private async Task<T> GetAsync<T>(string path, params (string Name, string Value)[] query) where T : WechatApiResponse, new()
    {
        using var response = await _httpClient.GetAsync(BuildUrl(path, query));
        var result = response.IsSuccessStatusCode
            ? await response.Content.ReadFromJsonAsync<T>()
            : new T { ErrorMessage = response.ReasonPhrase };
        result.RawStatus = (int)response.StatusCode;
        return result;
    }
}
