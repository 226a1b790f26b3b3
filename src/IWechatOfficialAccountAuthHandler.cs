/*
 * Defines the per-request WeChat authorization check that the filter and attribute call.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace BelraNo.Extensions.Wecaht;

public interface IWechatOfficialAccountAuthHandler
{
    Task<IActionResult> Authorization(DefaultHttpContext context, AbsWechatOfficialAccountAuthService authService = null);
}
