/*
 * Reads and writes a CSV die list. Parse drops every line up to and including the first one
 * starting with "X,Y,". Each remaining non-blank line becomes a die with zero-based X/Y and
 * one-based Column/Row, and its bin code is counted in BinSummary. The layout size comes from the
 * largest coordinates. Generate writes the header and then one "x,y,bin" line per die.
 */
using DataAnalyzer.WaferMaps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataAnalyzer.MapParser
{
    /// <summary>
    /// CSV Die列表: 以"X,Y,"开头的行为表头, 其后每行为 x,y,BinCode (X、Y从0开始)
    /// </summary>
    public class TxtCsvListWaferMapParser : WaferMapBase
    {
        private const string Header = "X,Y,BinCode";

        public override bool Parse(string content)
        {
            try
            {
                // Trim also strips the '\r' of "\r\n" endings. If no header is present, SkipWhile
                // consumes every line and no dies are read.
                var lines = content.Split('\n')
                    .Select(line => line.Trim())
                    .SkipWhile(line => !line.StartsWith("X,Y,"))
                    .Skip(1)
                    .Where(line => !string.IsNullOrEmpty(line));

                DieDatas.Clear();
                BinSummary.Clear();

                foreach (var line in lines)
                {
                    var parts = line.Split(',');
                    int x = int.Parse(parts[0]);
                    int y = int.Parse(parts[1]);
                    string binCode = parts[2].Trim();

                    DieDatas.Add(new DieData(x, y, binCode) { Column = x + 1, Row = y + 1 });

                    if (!BinSummary.ContainsKey(binCode))
                        BinSummary[binCode] = 0;
                    BinSummary[binCode]++;
                }

                LotId = WaferId = DeviceName = string.Empty;
                // Example: dies at (0,0) and (2,1) give Column 3 and Row 2. An empty list gives 0
                // by 0 through DefaultIfEmpty.
                MapLayout = new MapLayout
                {
                    Column = DieDatas.Select(die => die.X + 1).DefaultIfEmpty(0).Max(),
                    Row = DieDatas.Select(die => die.Y + 1).DefaultIfEmpty(0).Max(),
                    MapLotInfo = new MapLotInfo()
                };

                return true;
            }
            catch (Exception ex)
            {
                // A non-numeric coordinate or a line with fewer than three fields ends here as a
                // FormatException, with the cause kept as the inner exception.
                throw new FormatException("CSV Die列表格式解析失败", ex);
            }
        }

        public override string Generate()
        {
            var lines = new List<string> { Header };
            lines.AddRange(DieDatas.Select(die => $"{die.X},{die.Y},{die.BinCode}"));
            return string.Join(Environment.NewLine, lines);
        }
    }
}
