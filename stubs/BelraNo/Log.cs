// Stand-in for the maker's framework (BelraNo): its logger, writing errors to standard error.
using System;

namespace BelraNo.Logging;

/// <summary>
/// 日志
/// </summary>
public static class Log
{
    /// <summary>
    /// 记录错误
    /// </summary>
    public static void Error(string message) => Console.Error.WriteLine(message);
}
