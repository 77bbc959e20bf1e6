/*
 * Checks that each sample's Generate output, parsed again with auto-detection, yields the same
 * parser type, dies, ids, bin counts and layout size. It also checks that GeneratorMpa returns
 * each format's empty frame.
 */
using System;
using System.Linq;
using DataAnalyzer.MapParser;
using DataAnalyzer.WaferMaps;
using Xunit;

namespace DataAnalyzer.Tests;

public class GenerateTests
{
    [Theory]
    [InlineData("g85.xml")]
    [InlineData("e142.xml")]
    [InlineData("format11.txt")]
    [InlineData("output.txt")]
    [InlineData("list.csv")]
    public void GeneratedMap_ParsesBackToTheSameDiesAndIds(string name)
    {
        var original = TestMaps.Load(name);
        var copy = new WaferMapService();

        // No format is passed, so this also checks that generated text is detected as its own
        // format.
        var result = copy.ParseWaferMapContent(original.WaferMap.Generate());

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal(original.WaferMap.GetType(), copy.WaferMap.GetType());
        // Dies are compared in order as tuples of position, bin code, state and mark flag, so Row,
        // Column and Value fall outside this check.
        static object Key(IDieData die) => (die.X, die.Y, die.BinCode, die.BinState, die.IsMark);
        Assert.Equal(original.CurrentResult.Data.Select(Key), result.Data.Select(Key));
        var (a, b) = (original.WaferMap, copy.WaferMap);
        Assert.Equal((a.LotId, a.WaferId, a.DeviceName), (b.LotId, b.WaferId, b.DeviceName));
        Assert.Equal(a.BinSummary, b.BinSummary);
        Assert.Equal((a.MapLayout.Column, a.MapLayout.Row), (b.MapLayout.Column, b.MapLayout.Row));
    }

    [Fact]
    public void GeneratorMpa_ReturnsEachFormatsEmptyFrame()
    {
        var service = new WaferMapService();

        Assert.Contains("urn:semi-org:xsd.E142-1.V1005.SubstrateMap", service.GeneratorMpa(FileFormat.E142Xml));
        Assert.Contains("SEMI G85", service.GeneratorMpa(FileFormat.G85Xml));
        Assert.StartsWith("Format Version:1.1", service.GeneratorMpa(FileFormat.Format11Txt));
        Assert.Equal(new[] { "NEW MAP", "END MAP" }, service.GeneratorMpa(FileFormat.TxtOutput).Split(Environment.NewLine));
        // The service gives no CSV frame and throws NotSupportedException for it. An empty
        // parser's Generate returns only the header.
        Assert.Equal("X,Y,BinCode", new TxtCsvListWaferMapParser().Generate());
        Assert.Throws<NotSupportedException>(() => service.GeneratorMpa(FileFormat.TxtCsvList));
    }
}
