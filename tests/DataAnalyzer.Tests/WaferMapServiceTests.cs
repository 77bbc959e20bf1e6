/*
 * Exercises WaferMapService end to end. It covers format detection from content and then from file
 * extension, and failures for blank and missing paths that leave CurrentResult unchanged. It also
 * covers the logical-centre arithmetic, logger events that carry the exception, and a .txt file
 * without a map block.
 */
using System;
using System.IO;
using Xunit;

namespace DataAnalyzer.Tests;

public class WaferMapServiceTests
{
    [Fact]
    public void ParseWaferMap_DetectsFormatFromContentThenExtension_AndFailsOnBadPaths()
    {
        var service = new WaferMapService();
        var loaded = service.ParseWaferMap(TestMaps.PathOf("g85.xml"));
        Assert.True(loaded.IsSuccess);
        // CurrentResult holds the very object that the successful parse returned.
        Assert.Same(loaded, service.CurrentResult);

        var empty = service.ParseWaferMap(" ");
        Assert.False(empty.Success);
        Assert.Equal("文件路径不能为空", empty.ErrorMessage);
        var missing = service.ParseWaferMap(TestMaps.PathOf("missing.xml"));
        Assert.False(missing.Success);
        Assert.StartsWith("文件不存在", missing.ErrorMessage);
        // The failed path checks must not replace the last good result.
        Assert.Same(loaded, service.CurrentResult);

        // Without the E142 namespace marker the .xml extension still picks the E142 parser.
        var plain = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        File.WriteAllText(plain, File.ReadAllText(TestMaps.PathOf("e142.xml"))
            .Replace(" xmlns=\"urn:semi-org:xsd.E142-1.V1005.SubstrateMap\"", ""));
        try
        {
            Assert.True(service.ParseWaferMap(plain).IsSuccess);
            Assert.Equal("DEV142", service.WaferMap.DeviceName);
        }
        finally
        {
            File.Delete(plain);
        }
    }

    [Fact]
    public void LogicCenter_UsesLowerMiddleForEvenSizes()
    {
        var service = new WaferMapService();
        // Before any parse the centre is (0, 0).
        Assert.Equal((0, 0), (service.LogicCenterX, service.LogicCenterY));

        service.ParseWaferMap(TestMaps.PathOf("g85.xml")); // 5 columns, 3 rows
        // The centre is (count - 1) / 2 with integer division: 5 columns give 2, 4 give 1 and 3
        // rows give 1.
        Assert.Equal((2, 1), (service.LogicCenterX, service.LogicCenterY));
        service.ParseWaferMap(TestMaps.PathOf("e142.xml")); // 4 columns, 3 rows
        Assert.Equal((1, 1), (service.LogicCenterX, service.LogicCenterY));
    }

    /// <summary>
    /// Broken XML that carries the G85 marker fails as FormatException. Text with no known marker
    /// and no file to take an extension from fails as NotSupportedException.
    /// </summary>
    [Theory]
    [InlineData("<Map>SEMI G85 <broken></Map>", typeof(FormatException))]
    [InlineData("no marker here", typeof(NotSupportedException))]
    public void BadContent_FailsAndRaisesLoggerWithTheException(string content, Type expected)
    {
        var service = new WaferMapService();
        object sender = null;
        // The handler keeps the sender, and the test expects the service to pass the exception
        // itself as the sender.
        service._logger += (s, _) => sender = s;

        var result = service.ParseWaferMapContent(content);

        Assert.False(result.IsSuccess);
        Assert.StartsWith("内容解析失败", result.ErrorMessage);
        Assert.IsType(expected, result.Exception);
        Assert.Same(result.Exception, sender);
    }

    [Fact]
    public void TxtFileWithoutMapBlock_Fails()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        // There is a key line and a grid but no NEW MAP or END MAP, so the .txt file reaches the
        // TxtOutput parser and fails on the missing block.
        File.WriteAllText(path, "LotId:LOT01\n.11.\n");
        try
        {
            var result = new WaferMapService().ParseWaferMap(path);
            Assert.False(result.IsSuccess);
            Assert.Contains("TXT Output格式解析失败", result.ErrorMessage);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
