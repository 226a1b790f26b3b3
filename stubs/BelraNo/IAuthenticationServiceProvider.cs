// Stand-in for the maker's framework (BelraNo): the library only takes this interface and calls none of its members.
namespace BelraNo.Authorization;

/// <summary>
/// 身份验证服务提供器
/// </summary>
public interface IAuthenticationServiceProvider
{
}
