/*
 * Hosts the example: it registers cookie authentication, a distributed memory cache, controllers
 * and the WeChat services, publishes configuration and the root provider through MkApp, and maps a
 * root page guarded by the WeChat auth endpoint filter plus two endpoints returning the access
 * token and ticket.
 */
using BelraNo;
using BelraNo.Extensions.Wecaht;
using Example;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
// MkApp.Configuration is set before the services are registered, and MkApp.ServiceProvider only
// after Build, because MkApp reads settings and resolves services through these statics.
MkApp.Configuration = builder.Configuration;

builder.Services.AddHttpContextAccessor();
builder.Services.AddDistributedMemoryCache();
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie();
builder.Services.AddControllers();
builder.Services.AddWechat();
builder.Services.AddWechatOfficialAccountAuthService();

var app = builder.Build();
MkApp.ServiceProvider = app.Services;

// UseAuthentication runs ahead of the endpoints so a cookie from an earlier sign-in fills
// context.User, which Describe prints.
app.UseAuthentication();
app.MapGet("/", (HttpContext context) => WechatController.Describe(context.User))
    .AddEndpointFilter<WechatOfficialAccountAuthEndpointFilter>();
app.MapGet("/token", (WechatOfficialAccountAccessTokenManager manager) => manager.GetToken());
app.MapGet("/ticket", (WechatOfficialAccountAccessTokenManager manager) => manager.GetTicket());
app.MapControllers();

app.Run();
