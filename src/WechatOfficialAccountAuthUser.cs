using System.Text.Json.Serialization;

using Newtonsoft.Json;

namespace BelraNo.Extensions.Wecaht;

/// <summary>
/// 微信公众号授权用户信息
/// </summary>
public class WechatOfficialAccountAuthUser
{
    /// <summary>
    /// 微信用户OpenId
    /// </summary>
    [JsonPropertyName("openid"), JsonProperty("openid")]
    public string OpenId { get; set; }

    /// <summary>
    /// UnionId
    /// </summary>
    [JsonPropertyName("unionid"), JsonProperty("unionid")]
    public string UnionId { get; set; }

    /// <summary>
    /// 昵称
    /// </summary>
    [JsonPropertyName("nickname"), JsonProperty("nickname")]
    public string NickName { get; set; }

    /// <summary>
    /// 头像地址
    /// </summary>
    [JsonPropertyName("headimgurl"), JsonProperty("headimgurl")]
    public string HeadImgUrl { get; set; }
}
