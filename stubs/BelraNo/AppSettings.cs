// Stand-in for the maker's framework (BelraNo): the application settings, bound from the section AppSettings.
namespace BelraNo.Configuration;

/// <summary>
/// 应用设置
/// </summary>
public class AppSettings
{
    /// <summary>
    /// 应用密钥，用于签名
    /// </summary>
    public string AppKey { get; set; }
}
