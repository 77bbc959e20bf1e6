using System;
using System.IO;

namespace DataAnalyzer.Tests;

/// <summary>
/// Loads the sample maps of tests/data, which the build copies beside the test assembly.
/// </summary>
internal static class TestMaps
{
    public static string PathOf(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

    public static WaferMapService Load(string name)
    {
        var service = new WaferMapService();
        var result = service.ParseWaferMap(PathOf(name));
        if (!result.IsSuccess)
            throw new InvalidOperationException($"{name}: {result.ErrorMessage}", result.Exception);
        return service;
    }
}
