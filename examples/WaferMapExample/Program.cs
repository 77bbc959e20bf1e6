/*
 * Command-line example that parses the map file named by its one argument through WaferMapService.
 * It prints the lot, wafer and device ids, the die count, the count per bin and the logical
 * centre, and exits with 1 when the argument is missing or the parse fails.
 */
using System;
using System.Linq;
using DataAnalyzer;

// Loads one wafer map file and prints what the library read from it.
if (args.Length == 0)
{
    Console.WriteLine("usage: WaferMapExample <map file>");
    return 1;
}

var service = new WaferMapService();
var result = service.ParseWaferMap(args[0]);
if (!result.IsSuccess)
{
    Console.WriteLine($"failed: {result.ErrorMessage}");
    return 1;
}

var map = service.WaferMap;
Console.WriteLine($"lot: {map.LotId}, wafer: {map.WaferId}, device: {map.DeviceName}");
Console.WriteLine($"dies: {result.Data.Count()}");
Console.WriteLine("bins: " + string.Join(", ", map.BinSummary.Select(bin => $"{bin.Key}={bin.Value}")));
Console.WriteLine($"logical centre: ({service.LogicCenterX}, {service.LogicCenterY})");
return 0;
