/*
 * Reads and writes a text map framed by "NEW MAP" and "END MAP" lines. Parse trims the lines,
 * drops blank ones and hands the lines between the first pair of markers to ParseFromTxt.
 * ParseFromTxt takes "Key:Value" lines as LotId, WaferId or DeviceName and treats every other line
 * as a grid row. The width comes from the first row and the height from the row count, and
 * ParseBinCodeMap builds the dies. Generate writes the markers, each non-null id and the grid
 * lines produced with ".".
 */
using DataAnalyzer.WaferMaps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataAnalyzer.MapParser
{
    /// <summary>
    /// "NEW MAP … END MAP" 文本输出格式: Key:Value行给出LotId/WaferId/DeviceName, 其余每行一个网格行, "."为无Die
    /// </summary>
    public class TxtOutputWaferMapParser : WaferMapBase
    {
        public override bool Parse(string content)
        {
            try
            {
                var lines = content.Split('\n')
                    .Select(line => line.Trim())
                    .Where(line => !string.IsNullOrEmpty(line))
                    .ToList();

                int start = lines.IndexOf("NEW MAP");
                int end = lines.IndexOf("END MAP");
                // A missing END MAP (-1), or one that comes before NEW MAP, makes end < start, so
                // the block is rejected.
                if (start < 0 || end < start)
                    throw new FormatException("未找到NEW MAP/END MAP数据块");

                // Example: markers at index 0 and 4 give GetRange(1, 3), which is the three lines
                // between them.
                ParseFromTxt(lines.GetRange(start + 1, end - start - 1).ToArray());

                return true;
            }
            catch (Exception ex)
            {
                throw new FormatException("TXT Output格式解析失败", ex);
            }
        }

        protected override void ParseFromTxt(string[] lines)
        {
            // The ids are reset to null, so a key absent from the block stays null and Generate
            // leaves its line out.
            LotId = WaferId = DeviceName = null;
            // A split count of 2 keeps any further colons inside the value. Unknown keys are
            // ignored.
            foreach (var parts in lines.Where(line => line.Contains(":")).Select(line => line.Split(new[] { ':' }, 2)))
            {
                switch (parts[0].Trim())
                {
                    case "LotId": LotId = parts[1].Trim(); break;
                    case "WaferId": WaferId = parts[1].Trim(); break;
                    case "DeviceName": DeviceName = parts[1].Trim(); break;
                }
            }

            // A block that holds only key lines leaves no rows and fails here.
            var rows = lines.Where(line => !line.Contains(":")).ToArray();
            if (rows.Length == 0)
                throw new FormatException("未找到有效的晶粒数据");

            MapLayout = new MapLayout
            {
                Column = rows[0].Length,
                Row = rows.Length,
                MapLotInfo = new MapLotInfo { LotId = LotId, WaferId = WaferId }
            };

            ParseBinCodeMap(rows);
        }

        public override string Generate()
        {
            var lines = new List<string> { "NEW MAP" };
            // The keys are written in the same spelling that ParseFromTxt matches, so generated
            // text parses back to the same ids.
            foreach (var (key, value) in new[] { ("LotId", LotId), ("WaferId", WaferId), ("DeviceName", DeviceName) })
            {
                if (value != null)
                    lines.Add($"{key}:{value}");
            }
            lines.AddRange(GenerateBinCodeLines("."));
            lines.Add("END MAP");
            return string.Join(Environment.NewLine, lines);
        }
    }
}
