using BelraNo;
using BelraNo.DataEncryption.Extensions;
using BelraNo.Extensions.Wecaht;
using Example;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Security.Tests;

/// <summary>
/// 微信服务替身，整个测试类共用一个
/// </summary>
public sealed class StandInServer : IDisposable
{
    private readonly WebApplicationFactory<Visitor> _factory;

    /// <summary>
    /// 替身地址
    /// </summary>
    public string Address { get; }

    public StandInServer()
    {
        // The AppId and AppSecret given here are the same values Boot gives the example host; port
        // 0 lets Kestrel pick a free port.
        _factory = new WebApplicationFactory<Visitor>().WithWebHostBuilder(builder => builder
            .UseSetting("AppId", "wx0test").UseSetting("AppSecret", "test-secret").UseUrls("http://127.0.0.1:0"));
        // UseKestrel before StartServer makes a real socket listener, so the example's own HTTP
        // client and the test browsers can reach it by address.
        _factory.UseKestrel();
        _factory.StartServer();
        // The trailing slash is trimmed so paths can be appended as Address plus "/...".
        Address = _factory.ClientOptions.BaseAddress.ToString().TrimEnd('/');
    }

    public void Dispose() => _factory.Dispose();
}

/// <summary>
/// 每个任务一个测试：示例宿主按模式逐个启动（MkApp 每进程一个）
/// </summary>
public class WechatJobTests : IClassFixture<StandInServer>
{
    private readonly StandInServer _server;

    public WechatJobTests(StandInServer server) => _server = server;

    private WebApplicationFactory<ExampleAuthService> Boot(params string[] settings)
    {
        var factory = new WebApplicationFactory<ExampleAuthService>().WithWebHostBuilder(builder =>
        {
            builder.UseSetting("AppSettings:AppKey", "test-app-key")
                .UseSetting("WechatApiSettings:AppId", "wx0test")
                .UseSetting("WechatApiSettings:AppSecret", "test-secret")
                .UseSetting("WechatApiSettings:Endpoint", _server.Address)
                .UseSetting("WechatAuth:AuthorizationCenterUrl", _server.Address + "/wechat/official-account/auth")
                .UseUrls("http://127.0.0.1:0");
            foreach (var setting in settings)
            {
                // Only the text between the first and second '=' is used as the value.
                var parts = setting.Split('=');
                builder.UseSetting(parts[0], parts[1]);
            }
        });
        factory.UseKestrel();
        factory.StartServer();
        return factory;
    }

    private static HttpClient Browser(string userAgent = "Mozilla/5.0 MicroMessenger/8.0")
    {
        // Automatic redirects are off so each Location header can be inspected; the default agent
        // contains MicroMessenger, while the tests pass plain Mozilla/5.0 for a browser outside
        // WeChat.
        var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
        return client;
    }

    private static async Task<(Uri Url, string Body)> Follow(HttpClient client, string url)
    {
        var uri = new Uri(url);
        var response = await client.GetAsync(uri);
        // At most 10 hops are followed, each relative Location resolved against the current URI;
        // the handler's default cookie container carries the sign-in cookie into the following
        // hops.
        for (var hop = 0; response.Headers.Location != null && hop < 10; hop++)
        {
            uri = new Uri(uri, response.Headers.Location);
            response = await client.GetAsync(uri);
        }
        return (uri, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AccessTokenAndTicketComeFromWechatThenFromTheCache()
    {
        using (var example = Boot())
        {
            var client = Browser();
            var root = example.ClientOptions.BaseAddress;
            var token = await client.GetStringAsync(new Uri(root, "/token"));
            var ticket = await client.GetStringAsync(new Uri(root, "/ticket"));
            Assert.Matches("^[0-9a-f]{32}$", token);
            Assert.Matches("^[0-9a-f]{32}$", ticket);
            Assert.Equal(token, await client.GetStringAsync(new Uri(root, "/token")));
            Assert.Equal(ticket, await client.GetStringAsync(new Uri(root, "/ticket")));
        }
        using (var example = Boot("WechatApiSettings:AppSecret=wrong"))
        {
            var manager = example.Services.GetRequiredService<WechatOfficialAccountAccessTokenManager>();
            var error = await Assert.ThrowsAsync<Exception>(() => manager.GetToken());
            Assert.Equal("invalid appsecret", error.Message);
        }
    }

    [Fact]
    public async Task SignInThroughTheAuthorizationCenter()
    {
        using var example = Boot();
        var page = example.ClientOptions.BaseAddress + "?x=1";
        var client = Browser();
        var first = await client.GetAsync(page);
        // A WeChat agent on the guarded root page is first sent to the authorization center with
        // snsapi_base scope.
        Assert.StartsWith(_server.Address + "/wechat/official-account/auth?scope=snsapi_base&redirect_uri=", first.Headers.Location.ToString());

        var (url, body) = await Follow(client, page);
        Assert.Equal(page, url.ToString());
        Assert.Matches("^openid=o[0-9a-f]{32} nickname=$", body);

        // The test builds signatures as the lowercase MD5 of the time followed by the AppKey; a
        // time 100 seconds old is expected to be refused as expired, a wrong signature as wrong,
        // and an openid without t and s as unsigned.
        var old = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 100;
        var now = old + 100;
        Assert.Contains("非法请求:缺少签名", (await Follow(Browser(), page + "&openid=o1")).Body);
        Assert.Contains("非法请求:签名错误", (await Follow(Browser(), page + $"&openid=o1&t={now}&s=wrong")).Body);
        Assert.Contains("非法请求:签名过期", (await Follow(Browser(), page + $"&openid=o1&t={old}&s={$"{old}test-app-key".ToMD5Encrypt(false, false)}")).Body);
    }

    [Fact]
    public async Task SignInStraightThroughWechatReadsTheUserInfo()
    {
        using var example = Boot("WechatAuth:UseAuthorizationCenter=false", "WechatAuth:IsDisplayAuthorization=true");
        var page = example.ClientOptions.BaseAddress + "?x=1";
        var client = Browser();
        Assert.StartsWith(_server.Address + "/connect/oauth2/authorize?appid=wx0test&", (await client.GetAsync(page)).Headers.Location.ToString());

        var (url, body) = await Follow(client, page);
        Assert.Equal(page, url.ToString());
        Assert.Matches("^openid=o[0-9a-f]{32} nickname=visitor-o[0-9a-f]{5}$", body);

        Assert.Contains("<p>微信授权失败</p>", (await Follow(Browser(), page + "&code=never-issued&mkwxoar")).Body);
    }

    [Fact]
    public async Task BrowserOutsideWechatIsLetThroughOnlyWhenAllowed()
    {
        using (var example = Boot())
        {
            // By default a non-WeChat browser passes unauthenticated, so both claims print empty;
            // with IsAllowNonWxClientAccess false it gets the open-in-WeChat page.
            Assert.Equal("openid= nickname=", (await Follow(Browser("Mozilla/5.0"), example.ClientOptions.BaseAddress + "?x=1")).Body);
        }
        using (var example = Boot("WechatAuth:IsAllowNonWxClientAccess=false"))
        {
            Assert.Contains("<p>请在微信客户端打开链接</p>", (await Follow(Browser("Mozilla/5.0"), example.ClientOptions.BaseAddress + "?x=1")).Body);
        }
    }

    [Fact]
    public async Task MvcActionUnderTheAttributeSignsInTheSameWay()
    {
        using var example = Boot();
        var page = example.ClientOptions.BaseAddress + "mvc?y=2";
        var client = Browser();
        // The attribute on the /mvc action is expected to redirect an unsigned WeChat visitor just
        // as the endpoint filter does.
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync(page)).StatusCode);

        var (url, body) = await Follow(client, page);
        Assert.Equal(page, url.ToString());
        Assert.Matches("^openid=o[0-9a-f]{32} nickname=$", body);
    }

    [Fact]
    public async Task HandlerRefusesWithoutAnAuthService()
    {
        // A provider holding no services means no auth service is registered, so the handler is
        // expected to return a 401 result with the not-configured message.
        var context = new DefaultHttpContext { RequestServices = new ServiceCollection().BuildServiceProvider() };
        var result = await new DefaultWechatOfficialAccountAuthHandler().Authorization(context);
        Assert.Equal("微信授权失败！未配置微信授权服务类", Assert.IsType<UnauthorizedObjectResult>(result).Value);
    }
}
