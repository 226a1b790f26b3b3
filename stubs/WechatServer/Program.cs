// Stand-in for WeChat's servers and the authorization center, which can't be reached here: a small in-memory server
// that checks what it is sent and issues its own tokens, tickets, codes and visitors. AppId and AppSecret come from its configuration.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var appId = app.Configuration["AppId"];
var appSecret = app.Configuration["AppSecret"];
var accessTokens = new ConcurrentDictionary<string, bool>();
var codes = new ConcurrentDictionary<string, Visitor>();
var oauthTokens = new ConcurrentDictionary<string, Visitor>();

IResult Error(int code, string message) => Results.Json(new { errcode = code, errmsg = message });
string NewId() => Guid.NewGuid().ToString("N");

app.MapGet("/cgi-bin/token", (string grant_type, string appid, string secret) =>
{
    if (grant_type != "client_credential") return Error(40002, "invalid grant_type");
    if (appid != appId) return Error(40013, "invalid appid");
    if (secret != appSecret) return Error(40125, "invalid appsecret");
    var token = NewId();
    // Tokens kept here never lapse, unlike WeChat's, which expire after the expires_in seconds
    // returned.
    accessTokens[token] = true;
    return Results.Json(new { access_token = token, expires_in = 7200 });
});

app.MapGet("/cgi-bin/ticket/getticket", (string access_token, string type) =>
    access_token != null && accessTokens.ContainsKey(access_token)
        ? Results.Json(new { errcode = 0, errmsg = "ok", ticket = NewId(), expires_in = 7200 })
        : Error(40001, "invalid credential, access_token is invalid or not latest"));

app.MapGet("/connect/oauth2/authorize", (string appid, string redirect_uri, string response_type, string scope, string state) =>
{
    if (appid != appId) return Error(40013, "invalid appid");
    var code = NewId();
    codes[code] = Visitor.New(scope);
    return Results.Redirect(QueryHelpers.AddQueryString(redirect_uri, new Dictionary<string, string> { ["code"] = code, ["state"] = state ?? "" }));
});

app.MapGet("/sns/oauth2/access_token", (string appid, string secret, string code, string grant_type) =>
{
    if (appid != appId || secret != appSecret) return Error(40125, "invalid appsecret");
    // TryRemove makes each code single-use as on WeChat, but codes never expire here, unlike
    // WeChat's, which lapse after a few minutes.
    if (code == null || !codes.TryRemove(code, out var visitor)) return Error(40029, "invalid code");
    var token = NewId();
    oauthTokens[token] = visitor;
    return Results.Json(new { access_token = token, expires_in = 7200, openid = visitor.OpenId, scope = visitor.Scope });
});

app.MapGet("/sns/userinfo", (string access_token, string openid) =>
{
    if (access_token == null || !oauthTokens.TryGetValue(access_token, out var visitor) || visitor.OpenId != openid) return Error(40001, "invalid credential");
    if (visitor.Scope != "snsapi_userinfo") return Error(48001, "api unauthorized");
    return Results.Json(new { openid = visitor.OpenId, unionid = visitor.UnionId, nickname = visitor.NickName, headimgurl = visitor.HeadImgUrl });
});

app.MapGet("/wechat/official-account/auth", (string scope, string redirect_uri) =>
{
    var visitor = Visitor.New(scope);
    var query = new Dictionary<string, string> { ["openid"] = visitor.OpenId };
    if (scope == "snsapi_userinfo")
    {
        query["unionid"] = visitor.UnionId;
        query["nickname"] = visitor.NickName;
        query["headimgurl"] = visitor.HeadImgUrl;
    }
    return Results.Redirect(QueryHelpers.AddQueryString(redirect_uri, query));
});

app.Run();

/// <summary>
/// 授权访客
/// </summary>
public record Visitor(string OpenId, string Scope)
{
    public string UnionId => "u" + OpenId;
    public string NickName => "visitor-" + OpenId.Substring(0, 6);
    public string HeadImgUrl => "http://127.0.0.1/headimg/" + OpenId + ".png";

    public static Visitor New(string scope) => new Visitor("o" + Guid.NewGuid().ToString("N"), scope);
}
