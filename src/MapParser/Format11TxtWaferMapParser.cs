/*
 * Reads and writes a line-based text wafer map made of "Key:Value" header lines followed by rows
 * of one-character bin symbols. Parse splits the text into trimmed, non-blank lines and gives the
 * same array to two readers. ParseHeaderInfo builds MapLayout and the lot, wafer and device fields
 * from the lines that contain a colon. ParseDieData then turns every other line into DieData
 * entries and per-symbol counts. The header must be read first, because die coordinates are
 * mirrored according to MapLayout.OriginLocation.
 */
using DataAnalyzer.WaferMaps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataAnalyzer.MapParser
{
    public class Format11TxtWaferMapParser : WaferMapBase
    {
        /// <summary>
        /// Returns true on success. Any failure is rethrown as a FormatException wrapping the
        /// original; for example, a missing Column Count makes int.Parse throw.
        /// </summary>
        public override bool Parse(string content)
        {
            try
            {
                // Splitting on '\n' and then trimming also strips a trailing '\r', so LF and CRLF
                // files produce the same lines.
                var lines = content.Split('\n')
                    .Select(line => line.Trim())
                    .Where(line => !string.IsNullOrEmpty(line))
                    .ToArray();

                ParseHeaderInfo(lines);
                ParseDieData(lines);

                return true;
            }
            catch (Exception ex)
            {
                throw new FormatException("Format 1.1 TXT格式解析失败", ex);
            }
        }

        public override string Generate()
        {
            var layout = MapLayout ?? new MapLayout { MapLotInfo = new MapLotInfo() };
            // 与ParseHeaderInfo读取的键和措辞一致
            var lines = new List<string>
            {
                "Format Version:1.1",
                $"Lot Number:{LotId}",
                $"Wafer Number:{WaferId}",
                $"Device Name:{DeviceName}",
                $"Column Count:{layout.Column}",
                $"Row Count:{layout.Row}",
                "Origin Loc:" + layout.OriginLocation switch
                {
                    OriginLocation.UpperLeft => "upper left",
                    OriginLocation.UpperRight => "upper right",
                    OriginLocation.LowerRight => "lower right",
                    _ => "bottom left"
                },
                "Wafer Flat:" + layout.NotchDirection switch
                {
                    NotchDirection.LEFT => "left",
                    NotchDirection.TOP => "up",
                    NotchDirection.RIGHT => "right",
                    _ => "down"
                },
                $"Null Bin:{layout.MapLotInfo.NullStr.FirstOrDefault()}"
            };
            // Only the first pass symbol and the first fail symbol are written, one BinInformation
            // line each. A quality whose first symbol is empty is left out, which matches the
            // empty string ParseHeaderInfo stores when the file has no such line.
            foreach (var (symbols, quality) in new[] { (layout.MapLotInfo.PassStr, "PASS"), (layout.MapLotInfo.FallStr, "FAIL") })
            {
                if (!string.IsNullOrEmpty(symbols.FirstOrDefault()))
                    lines.Add($"BinInformation:{symbols[0]} {quality}");
            }

            // AdjustCoordinates是自身的逆运算, 把Die放回文件中的位置
            lines.AddRange(GenerateBinCodeLines(".", die => AdjustCoordinates(die.X, die.Y, layout.Row, layout.Column)));
            return string.Join(Environment.NewLine, lines);
        }

        private void ParseHeaderInfo(string[] lines)
        {
            var headerDict = new Dictionary<string, string>();
            string passStr = string.Empty;
            string failStr = string.Empty;

            
            foreach (var line in lines)
            {
                // Every line containing a colon is treated as a header line and stored under the
                // text before its first colon. A later line with the same key overwrites an
                // earlier one, and these lines are never read as die rows.
                if (line.Contains(":"))
                {
                    var parts = line.Split(new[] { ':' }, 2);
                    if (parts.Length == 2)
                    {
                        headerDict[parts[0].Trim()] = parts[1].Trim();
                    }
                    if (line.StartsWith("BinInformation"))
                    {
                        parts = line.Split(new[] { ':' }, 2);
                        // Only the first non-blank character of the value is taken as the bin
                        // symbol, so "1 PASS" and " 1 PASS" both map symbol "1" to pass.
                        if (parts[1].EndsWith("PASS"))
                        {
                            passStr = parts[1].TrimStart()[0].ToString();
                        }
                        // A line such as "BinInformation:X FAIL" sets failStr to "X". A later
                        // BinInformation line with the same quality replaces the earlier symbol.
                        if (parts[1].EndsWith("FAIL"))
                        {
                            failStr = parts[1].TrimStart()[0].ToString();
                        }
                    }

                }
            }

            // 构建MapLayout
            MapLayout = new MapLayout
            {
                MapLotInfo = new MapLotInfo
                {
                    LotId = GetHeaderValue(headerDict, "Lot Number"),
                    WaferId = GetHeaderValue(headerDict, "Wafer Number"),
                    FallStr = new[] { failStr },
                    PassStr = new[] { passStr },
                    NullStr = new[] { GetHeaderValue(headerDict, "Null Bin") }
                },
                Column = int.Parse(GetHeaderValue(headerDict, "Column Count")),
                Row = int.Parse(GetHeaderValue(headerDict, "Row Count")),
                OriginLocation = ParseOriginLocation(GetHeaderValue(headerDict, "Origin Loc")),
                NotchDirection = ParseNotchDirection(GetHeaderValue(headerDict, "Wafer Flat")),
                DieWidth = 1,
                DieHeight = 1,
                HorizontalSpacing = 1,
                VerticalSpacing = 1
            };

            
            LotId = MapLayout.MapLotInfo.LotId;
            WaferId = MapLayout.MapLotInfo.WaferId;
            DeviceName= GetHeaderValue(headerDict, "Device Name");
        }

        private void ParseDieData(string[] lines)
        {
            
                // Any non-blank line without a colon is a die row, so the row count used below is
                // the number of such lines, not the declared Row Count.
                var dieLines = lines.Where(line => !line.Contains(":") && !string.IsNullOrWhiteSpace(line)).ToArray();
                if (dieLines.Length == 0)
                    throw new FormatException("未找到有效的晶粒数据");

                // DieDatas and BinSummary are cleared only after at least one die row has been
                // found, so a file without rows throws before they change.
                DieDatas.Clear();
                BinSummary.Clear();

                int totalRows = dieLines.Length;
                // The column count used for mirroring comes from the first row's length, even when
                // later rows are longer or shorter.
                int totalCols = dieLines[0].Length;

                for (int y = 0; y < totalRows; y++)
                {
                    string line = dieLines[y];
                    for (int x = 0; x < line.Length; x++)
                    {
                        // Each character is one die. "." marks a blank position and is skipped, so
                        // it produces neither a DieData nor a BinSummary count.
                        string symbol = line[x].ToString();

                        // 跳过空白位置
                        if (symbol == ".")
                            continue;

                        // 创建Die并添加，使用自定义的CreateDieItem方法
                        var die = CreateDieItem(x, y, symbol, totalRows, totalCols);
                        die.IsEmpty = symbol == ".";
                        die.BinCode = symbol;
                        die.BinState = ParseBinState(symbol);
                        DieDatas.Add(die);

                        // 统计
                        if (!BinSummary.ContainsKey(symbol))
                            BinSummary[symbol] = 0;
                        BinSummary[symbol]++;
                    }
                }
            
        }

        private DieData CreateDieItem(int x, int y, string binCode, int totalRows, int totalCols)
        {
            // 根据原点位置调整坐标
            var adjustedCoords = AdjustCoordinates(x, y, totalRows, totalCols);

            return new DieData
            {
                X = adjustedCoords.adjustedX,
                Y = adjustedCoords.adjustedY,
                BinCode = binCode
            };
        }

        /// <summary>
        /// With 5 rows and 8 columns, file position (2, 0) becomes (2, 4) under LowerLeft, (5, 0)
        /// under UpperRight and (5, 4) under LowerRight. Each mirrored axis uses size - 1 - index.
        /// </summary>
        private (int adjustedX, int adjustedY) AdjustCoordinates(int x, int y, int totalRows, int totalCols)
        {
            switch (MapLayout.OriginLocation)
            {
                case OriginLocation.LowerLeft:
                    return (x, totalRows - 1 - y);
                case OriginLocation.UpperLeft:
                    return (x, y);
                case OriginLocation.UpperRight:
                    return (totalCols - 1 - x, y);
                case OriginLocation.LowerRight:
                    return (totalCols - 1 - x, totalRows - 1 - y);
                default:
                    return (x, y);
            }
        }

        private string GetHeaderValue(Dictionary<string, string> headerDict, string key)
        {
            // A missing key yields an empty string, so a missing Row Count or Column Count reaches
            // int.Parse as "" and throws.
            return headerDict.ContainsKey(key) ? headerDict[key] : string.Empty;
        }

        private OriginLocation ParseOriginLocation(string originLoc)
        {
           
            // Matching ignores case. Any unrecognized or empty text, including a missing Origin
            // Loc, falls back to LowerLeft, the same result as "bottom left".
            return originLoc?.ToLower() switch
            {
                "bottom left" => OriginLocation.LowerLeft,
                "upper left" => OriginLocation.UpperLeft,
                "upper right" => OriginLocation.UpperRight,
                "lower right" => OriginLocation.LowerRight,
                _ => OriginLocation.LowerLeft
            };
        }

        private NotchDirection ParseNotchDirection(string waferFlat)
        {
            
            // Matching ignores case. "down", any unrecognized text and a missing Wafer Flat all
            // give BOTTOM, which Generate writes back as "down".
            return waferFlat?.ToLower() switch
            {
                "down" => NotchDirection.BOTTOM,
                "left" => NotchDirection.LEFT,
                "up" => NotchDirection.TOP,
                "right" => NotchDirection.RIGHT,
                _ => NotchDirection.BOTTOM
            };
        }
    }
}
