// Stand-in for the maker's framework (BelraNo): its MD5 string extension.
using System;
using System.Security.Cryptography;
using System.Text;

namespace BelraNo.DataEncryption.Extensions;

/// <summary>
/// 加密扩展
/// </summary>
public static class EncryptionExtensions
{
    /// <summary>
    /// MD5 十六进制摘要
    /// </summary>
    /// <param name="text"></param>
    /// <param name="isUpper">是否大写</param>
    /// <param name="isShort">是否16位</param>
    public static string ToMD5Encrypt(this string text, bool isUpper, bool isShort)
    {
        var hex = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        hex = isShort ? hex.Substring(8, 16) : hex;
        return isUpper ? hex : hex.ToLowerInvariant();
    }
}
