/*
 * Caches the official account access token and a ticket in a distributed cache, calling the WeChat
 * API only when the cache has no value. GetTicket uses GetToken when no access token is passed in.
 * Both methods throw when the API reports a failure, so nothing is cached on error.
 */
using Microsoft.Extensions.Caching.Distributed;
using SKIT.FlurlHttpClient.Wechat.Api;
using SKIT.FlurlHttpClient.Wechat.Api.Models;
using System;
using System.Threading.Tasks;

namespace BelraNo.Extensions.Wecaht;

/// <summary>
/// 微信公众号访问令牌管理
/// </summary>
public class WechatOfficialAccountAccessTokenManager
{
    /// <summary>
    /// 缓存键定义
    /// </summary>
    private readonly string CACHE_KEY = "MK:WECHAT-OFFICIAL-ACCOUNT:ACCESS-TOKEN";
    private readonly string TICKET_CACHE_KEY = "MK:WECHAT-OFFICIAL-ACCOUNT:TICKET";

    private WechatApiClient WechatApi { get; set; }
    private IDistributedCache TokenCache { get; set; }



    /// <summary>
    /// 微信公众号访问令牌管理
    /// </summary>
    /// <param name="wechatApiClient"></param>
    /// <param name="cache"></param>
    public WechatOfficialAccountAccessTokenManager(WechatApiClient wechatApiClient, IDistributedCache cache)
    {
        WechatApi = wechatApiClient;
        TokenCache = cache;
    }

    /// <summary>
    /// 获取访问令牌
    /// </summary>
    /// <param name="accessToken"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public async Task<string> GetToken(string accessToken = null)
    {
        // Each distinct argument gets its own cache entry; a null argument maps to the key ending
        // in :DEFAULT.
        var tokenCacheKey = $"{CACHE_KEY}:{accessToken ?? "DEFAULT"}";

        var token = await TokenCache.GetStringAsync(tokenCacheKey);
        if (string.IsNullOrEmpty(token))
        {
            var result = await WechatApi.ExecuteCgibinTokenAsync(new CgibinTokenRequest()
            {
                AccessToken = tokenCacheKey,
                GrantType = "client_credential"
            });
            if (result.IsSuccessful())
            {
                token = result.AccessToken;

                // Example: an ExpiresIn of 7200 gives an absolute lifetime of 6900 seconds, ending
                // five minutes before the token expires. The three-minute sliding window drops the
                // entry sooner if nobody reads it.
                await TokenCache.SetStringAsync(tokenCacheKey, token, new DistributedCacheEntryOptions()
                {
                    SlidingExpiration = TimeSpan.FromMinutes(3),
                    AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(result.ExpiresIn - 5 * 60)
                });
            }
            else
            {
                throw new Exception(result.ErrorMessage ?? "获取访问令牌的时候异常！");
            }

        }


        return token;


    }

    /// <summary>
    /// 获取Ticket
    /// </summary>
    /// <param name="accessToken"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public async Task<string> GetTicket(string accessToken = null)
    {
        // The ticket is cached under a single key, so the accessToken argument is only used when
        // that key is empty.
        var ticket = await TokenCache.GetStringAsync(TICKET_CACHE_KEY);

        if (string.IsNullOrEmpty(ticket))
        {
            // With no token supplied, the cached or newly fetched default token is used.
            accessToken ??= await GetToken();
            var result = await WechatApi.ExecuteCgibinTicketGetTicketAsync(new CgibinTicketGetTicketRequest()
            {
                AccessToken = accessToken,
                Type = "wx_card"

            });
            if (result.IsSuccessful())
            {
                ticket = result.Ticket;


                await TokenCache.SetStringAsync(TICKET_CACHE_KEY, ticket, new DistributedCacheEntryOptions()
                {
                    SlidingExpiration = TimeSpan.FromMinutes(3),
                    AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(result.ExpiresIn - 5 * 60)
                });
            }
            else
            {
                throw new Exception(result.ErrorMessage ?? "获取Ticket的时候异常！");
            }

        }


        return ticket;
    }
}
