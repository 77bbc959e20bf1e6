/*
 * Parses the sample maps and short hand-written inputs. For each format it checks the dies read,
 * bin states, mark flags, ids, bin counts, bin definitions and layout. It also covers how Format
 * 1.1 places rows and columns by origin and how the text formats report bad input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAnalyzer.WaferMaps;
using Xunit;

namespace DataAnalyzer.Tests;

public class ParserTests
{
    /// <summary>
    /// Returns the die at (x, y), or null where none was read. SingleOrDefault also fails the test
    /// if two dies share a position.
    /// </summary>
    private static IDieData Die(WaferMapService service, int x, int y) =>
        service.CurrentResult.Data.SingleOrDefault(die => die.X == x && die.Y == y);

    [Fact]
    public void G85_ReadsDiesStatesIdsAndLayout()
    {
        var service = TestMaps.Load("g85.xml");
        var map = service.WaferMap;

        Assert.Equal(11, service.CurrentResult.Data.Count());
        Assert.Null(Die(service, 0, 0)); // NullBin "F" is skipped
        var reference = Die(service, 2, 0);
        // For X=2, Y=0 the one-based position is Column 3, Row 1.
        Assert.Equal(("Z", BinState.REF, true, 3, 1), (reference.BinCode, reference.BinState, reference.IsMark, reference.Column, reference.Row));
        Assert.Equal(BinState.PASS, Die(service, 0, 1).BinState);
        Assert.Equal(BinState.FAIL, Die(service, 1, 1).BinState);
        Assert.Equal(BinState.NONE, Die(service, 3, 1).BinState);
        Assert.Equal(BinState.NODIE, Die(service, 1, 2).BinState);
        Assert.False(Die(service, 0, 1).IsMark);

        // Seven of the eleven dies carry bin "1".
        Assert.Equal(7, map.BinSummary["1"]);
        Assert.Equal(5, map.BinDefinitions.Count);
        Assert.Equal("Reject", map.BinDefinitions["X"].BinDescription);
        // map.WaferId and the layout's lot-info WaferId are expected to hold different values
        // here.
        Assert.Equal(("LOT85", "S85", "DEV85", "W85"), (map.LotId, map.WaferId, map.DeviceName, map.MapLayout.MapLotInfo.WaferId));
        var layout = map.MapLayout;
        Assert.Equal((3, 5), (layout.Row, layout.Column));
        // StepSizeY is absent, so the vertical step falls back to the die height.
        Assert.Equal((2.5, 3.0, 2.75, 3.0), (layout.DieWidth, layout.DieHeight, layout.HorizontalSpacing, layout.VerticalSpacing));
    }

    [Fact]
    public void E142_ReadsBinCodeRowsIdsAndDeviceLayout()
    {
        var service = TestMaps.Load("e142.xml");
        var map = service.WaferMap;

        Assert.Equal(8, service.CurrentResult.Data.Count());
        Assert.Null(Die(service, 0, 0));
        Assert.Equal("X", Die(service, 1, 1).BinCode);
        Assert.Equal(new Dictionary<string, int> { ["1"] = 6, ["X"] = 2 }, map.BinSummary);
        Assert.Equal("Pass", map.BinDefinitions["1"].BinQuality);
        Assert.Equal(("LOT142", "W142", "DEV142"), (map.LotId, map.WaferId, map.DeviceName));
        Assert.Equal((4, 3), (map.MapLayout.Column, map.MapLayout.Row));
        // Bin "1" is defined with Pass quality, yet ParseBinState returns NONE for it.
        Assert.Equal(BinState.NONE, map.ParseBinState("1"));
    }

    [Fact]
    public void Format11_ReadsHeaderSymbolsAndMirrorsBottomLeftOrigin()
    {
        var service = TestMaps.Load("format11.txt");
        var map = service.WaferMap;

        Assert.Equal(("LOT11", "W11", "DEV11"), (map.LotId, map.WaferId, map.DeviceName));
        // Eight dies fill a 4-column, 3-row grid.
        Assert.Equal((4, 3), (map.MapLayout.Column, map.MapLayout.Row));
        Assert.Equal((OriginLocation.LowerLeft, NotchDirection.LEFT), (map.MapLayout.OriginLocation, map.MapLayout.NotchDirection));
        // The first file row ".1N." is the top one, so it lands on y = 2.
        Assert.Equal(("1", BinState.PASS), (Die(service, 1, 2).BinCode, Die(service, 1, 2).BinState));
        Assert.Equal(("N", BinState.NONE), (Die(service, 2, 2).BinCode, Die(service, 2, 2).BinState));
        Assert.Equal(BinState.FAIL, Die(service, 1, 1).BinState);
        Assert.Equal(8, service.CurrentResult.Data.Count());
    }

    [Theory]
    [InlineData("", OriginLocation.LowerLeft, 1, 1)]
    [InlineData("Origin Loc:upper right\n", OriginLocation.UpperRight, 2, 0)]
    public void Format11_OriginDefaultsToBottomLeftAndMirrorsColumns(string originLine, OriginLocation origin, int x, int y)
    {
        // Each case is a 4x2 grid with one PASS die in file row 0, column 1. With no origin line
        // the origin defaults to LowerLeft, so the top file row maps to y = 1 and x stays 1. With
        // upper right, y stays 0 and columns are mirrored: x = 4 - 1 - 1 = 2.
        var content = "Format Version:1.1\nColumn Count:4\nRow Count:2\n" + originLine + "BinInformation: 1 PASS\n.1..\n....\n";
        var service = new WaferMapService();
        Assert.True(service.ParseWaferMapContent(content).IsSuccess);
        Assert.Equal(origin, service.WaferMap.MapLayout.OriginLocation);
        var die = Assert.Single(service.CurrentResult.Data);
        Assert.Equal((x, y, BinState.PASS), (die.X, die.Y, die.BinState));
    }

    [Fact]
    public void TxtOutput_ReadsKeysAndGrid()
    {
        var service = TestMaps.Load("output.txt");
        var map = service.WaferMap;

        Assert.Equal(("LOT01", "W01", "DEV1"), (map.LotId, map.WaferId, map.DeviceName));
        Assert.Equal(8, service.CurrentResult.Data.Count());
        // The CSV and grid formats both give Column = X + 1 and Row = Y + 1.
        Assert.Equal(("X", 2, 2), (Die(service, 1, 1).BinCode, Die(service, 1, 1).Column, Die(service, 1, 1).Row));
        Assert.Equal(new Dictionary<string, int> { ["1"] = 7, ["X"] = 1 }, map.BinSummary);
        Assert.Equal((1, 1), (service.LogicCenterX, service.LogicCenterY));
    }

    [Fact]
    public void TxtCsvList_ReadsDieRowsAndSizesLayoutByLargestCoordinate()
    {
        var service = TestMaps.Load("list.csv");
        var map = service.WaferMap;

        Assert.Equal(5, service.CurrentResult.Data.Count());
        var die = Die(service, 0, 1);
        Assert.Equal(("X", 1, 2), (die.BinCode, die.Column, die.Row));
        Assert.Equal(new Dictionary<string, int> { ["1"] = 3, ["X"] = 1, ["2"] = 1 }, map.BinSummary);
        // The largest X is 2 and the largest Y is 1, giving 3 columns and 2 rows. With integer
        // division, (3 - 1) / 2 = 1 and (2 - 1) / 2 = 0 give the centre (1, 0).
        Assert.Equal((3, 2), (map.MapLayout.Column, map.MapLayout.Row));
        Assert.Equal((1, 0), (service.LogicCenterX, service.LogicCenterY));
    }

    [Theory]
    [InlineData("X,Y,BinCode\n1,a,1\n", FileFormat.TxtCsvList)]
    [InlineData("NEW MAP\nLotId:L\nEND MAP\n", FileFormat.TxtOutput)]
    public void TextFormats_RejectBadCoordinatesAndEmptyGrids(string content, FileFormat format)
    {
        // A non-numeric Y in the CSV and a TxtOutput block with only a key line both come back as
        // failed results carrying a FormatException instead of throwing.
        var result = new WaferMapService().ParseWaferMapContent(content, format);
        Assert.False(result.IsSuccess);
        Assert.IsType<FormatException>(result.Exception);
    }
}
