/*
 * Result contract for service calls: the payload, success flags, error text, exception and parsed
 * map layout.
 */
using System;
using DataAnalyzer.WaferMaps;

namespace DataAnalyzer;

/// <summary>
/// 服务层结果接口
/// </summary>
public interface IServiceResult<T>
{
    MapLayout MapLayout { get; }
    bool Success { get; }
    T Data { get; }
    bool IsSuccess { get; }
    string ErrorMessage { get; }
    Exception Exception { get; }
}
