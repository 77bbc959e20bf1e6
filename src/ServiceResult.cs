/*
 * Wraps a service call's outcome: Ok stores data with Success true, Fail stores a message and
 * optional exception, and IsSuccess mirrors Success.
 */
using System;
using DataAnalyzer.WaferMaps;

namespace DataAnalyzer;

/// <summary>
/// 服务层结果封装
/// </summary>
public class ServiceResult<T> : IServiceResult<T>
{
    /// <summary>
    /// Neither factory sets this, so it stays null unless assigned afterwards.
    /// </summary>
    public MapLayout MapLayout { get; set; }
    
    public bool Success { get; set; }
    public T Data { get; set; }
    public bool IsSuccess => Success;
    public string ErrorMessage { get; set; }
    public Exception Exception { get; set; }

    public static ServiceResult<T> Ok(T data) => new() {Success = true, Data = data};
    public static ServiceResult<T> Fail(string error, Exception ex = null) => new() {Success = false, ErrorMessage = error, Exception = ex};
}
