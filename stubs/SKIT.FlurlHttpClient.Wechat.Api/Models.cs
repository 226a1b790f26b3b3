// Stand-in for SKIT.FlurlHttpClient.Wechat.Api (not served here): the request and response models this library uses,
// read from WeChat's JSON.
using System.Text.Json.Serialization;

namespace SKIT.FlurlHttpClient.Wechat.Api.Models;

/// <summary>
/// 微信API请求
/// </summary>
public abstract class WechatApiRequest
{
    /// <summary>
    /// 访问令牌
    /// </summary>
    public string AccessToken { get; set; }
}

/// <summary>
/// 微信API响应
/// </summary>
public abstract class WechatApiResponse
{
    /// <summary>
    /// HTTP状态码
    /// </summary>
    [JsonIgnore]
    public int RawStatus { get; set; }

    /// <summary>
    /// 错误码
    /// </summary>
    [JsonPropertyName("errcode")]
    public int ErrorCode { get; set; }

    /// <summary>
    /// 错误信息
    /// </summary>
    [JsonPropertyName("errmsg")]
    public string ErrorMessage { get; set; }

    /// <summary>
    /// HTTP成功且错误码为0
    /// </summary>
    public bool IsSuccessful() => RawStatus >= 200 && RawStatus < 300 && ErrorCode == 0;
}

/// <summary>
/// 获取访问令牌请求
/// </summary>
public class CgibinTokenRequest : WechatApiRequest
{
    /// <summary>
    /// 授权类型
    /// </summary>
    public string GrantType { get; set; }
}

/// <summary>
/// 获取访问令牌响应
/// </summary>
public class CgibinTokenResponse : WechatApiResponse
{
    /// <summary>
    /// 访问令牌
    /// </summary>
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; }

    /// <summary>
    /// 有效期（秒）
    /// </summary>
    [JsonPropertyName("expires_in")]
    public int ExpiresIn { get; set; }
}

/// <summary>
/// 获取Ticket请求
/// </summary>
public class CgibinTicketGetTicketRequest : WechatApiRequest
{
    /// <summary>
    /// Ticket类型
    /// </summary>
    public string Type { get; set; }
}

/// <summary>
/// 获取Ticket响应
/// </summary>
public class CgibinTicketGetTicketResponse : WechatApiResponse
{
    /// <summary>
    /// Ticket
    /// </summary>
    [JsonPropertyName("ticket")]
    public string Ticket { get; set; }

    /// <summary>
    /// 有效期（秒）
    /// </summary>
    [JsonPropertyName("expires_in")]
    public int ExpiresIn { get; set; }
}

/// <summary>
/// 网页授权访问令牌请求
/// </summary>
public class SnsOAuth2AccessTokenRequest : WechatApiRequest
{
    /// <summary>
    /// 授权Code
    /// </summary>
    public string Code { get; set; }
}

/// <summary>
/// 网页授权访问令牌响应
/// </summary>
public class SnsOAuth2AccessTokenResponse : WechatApiResponse
{
    /// <summary>
    /// 网页授权访问令牌
    /// </summary>
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; }

    /// <summary>
    /// 用户OpenId
    /// </summary>
    [JsonPropertyName("openid")]
    public string OpenId { get; set; }
}

/// <summary>
/// 授权用户信息请求
/// </summary>
public class SnsUserInfoRequest : WechatApiRequest
{
    /// <summary>
    /// 用户OpenId
    /// </summary>
    public string OpenId { get; set; }
}

/// <summary>
/// 授权用户信息响应
/// </summary>
public class SnsUserInfoResponse : WechatApiResponse
{
    /// <summary>
    /// UnionId
    /// </summary>
    [JsonPropertyName("unionid")]
    public string UnionId { get; set; }

    /// <summary>
    /// 昵称
    /// </summary>
    [JsonPropertyName("nickname")]
    public string Nickname { get; set; }

    /// <summary>
    /// 头像地址
    /// </summary>
    [JsonPropertyName("headimgurl")]
    public string HeadImageUrl { get; set; }
}
