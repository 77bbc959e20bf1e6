/*
 * Base class for format parsers. Each subclass fills DieDatas, MapLayout and the bin maps from
 * text in Parse, and writes them back in Generate. ParseBinCodeMap and GenerateBinCodeLines
 * convert between a character grid and die records, and SerializeXml serves XML-backed formats.
 * ParseBinState classifies a bin code using MapLayout's lot info, which must be set before it is
 * called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace DataAnalyzer.WaferMaps;

public abstract class WaferMapBase
{
    public List<IDieData> DieDatas { get; protected set; }
    public string LotId { get; protected set; }
    public string WaferId { get; protected set; }
    public string DeviceName { get; protected set; }
    public Dictionary<string, int> BinSummary { get; protected set; }

    public MapLayout MapLayout { get; protected set; }

    public Dictionary<string, MapSerialization.E142.BinDefinition> BinDefinitions { get; protected set; }
    public MapSerialization.E142.BinCodeMap BinCode { get; set; }

    protected WaferMapBase()
    {
        DieDatas = new List<IDieData>();
        BinSummary = new Dictionary<string, int>();
        BinDefinitions = new Dictionary<string, MapSerialization.E142.BinDefinition>();
    }

    public abstract bool Parse(string content);
    public abstract string Generate();

    protected virtual void ParseFromTxt(string[] lines)
    {
    }

    /// <summary>
    /// Clears earlier results so a reparse does not accumulate dies or counts. Expects at least one
    /// line, each at least as long as the first, since the width comes from the first line.
    /// </summary>
    protected virtual void ParseBinCodeMap(string[] binCodeLines)
    {
        DieDatas.Clear();
        BinSummary.Clear();

        var height = binCodeLines.Length;
        var width = binCodeLines[0].Length;

        // Example: lines "1.2" and "11." give dies at (0,0), (2,0), (0,1) and (1,1), and
        // BinSummary {1:3, 2:1}. X and Y are zero-based, while Column and Row are one-based.
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                string srcCode = binCodeLines[y][x].ToString();
                if (srcCode == ".")
                {
                    continue;
                }

                var item = new DieData(x, y, srcCode)
                {
                    IsEmpty = srcCode == ".",
                    BinCode = srcCode,
                    Column = x + 1,
                    Row = y + 1
                };

                DieDatas.Add(item);

                if (!BinSummary.ContainsKey(srcCode))
                    BinSummary[srcCode] = 0;
                BinSummary[srcCode]++;
            }
        }
    }

    /// <summary>
    /// ParseBinCodeMap的逆过程: 每个Die一个字符, 无Die处填filler; 行列数取MapLayout的Row和Column,
    /// 未设置(或Die超出)时按Die的位置计算. position给出Die在网格中的位置, 默认为X和Y.
    /// </summary>
    protected string[] GenerateBinCodeLines(string filler, Func<IDieData, (int x, int y)> position = null)
    {
        position ??= die => (die.X, die.Y);
        var cells = DieDatas.Select(die => (pos: position(die), die.BinCode)).ToList();
        // Append keeps Max from seeing an empty sequence, so no dies and no layout give zero rows.
        // Example: dies at (0,0) and (2,1) with Row 3 and Column 2 give 3 rows by max(1,2,3) and 3
        // columns by max(1,3,2).
        int rows = cells.Select(c => c.pos.y + 1).Append(MapLayout?.Row ?? 0).Max();
        int columns = cells.Select(c => c.pos.x + 1).Append(MapLayout?.Column ?? 0).Max();

        var grid = Enumerable.Range(0, rows).Select(_ => Enumerable.Repeat(filler, columns).ToArray()).ToArray();
        foreach (var (pos, binCode) in cells)
            grid[pos.y][pos.x] = binCode;
        return grid.Select(row => string.Concat(row)).ToArray();
    }

    /// <summary>
    /// 用XmlSerializer把映射对象写成UTF-8的XML文本
    /// </summary>
    protected static string SerializeXml<T>(T data)
    {
        using var stream = new MemoryStream();
        // The writer is disposed before the stream is read, so its output is flushed.
        // UTF8Encoding(false) writes no byte-order mark, so the returned string has no leading BOM
        // character.
        using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
        {
            new XmlSerializer(typeof(T)).Serialize(writer, data);
        }
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    public BinState ParseBinState(string binCode)
    {
        bool isPass = MapLayout.MapLotInfo.PassStr.Any(a => a == binCode);
        bool isFail = MapLayout.MapLotInfo.FallStr.Any(a => a == binCode);
        bool isRef = MapLayout.MapLotInfo.RefStr.Any(a => a == binCode);
        bool isNone = MapLayout.MapLotInfo.NullStr.Any(a => a == binCode);
        bool isNoDie = MapLayout.MapLotInfo.NoDie.Any(a => a == binCode);
        
        // Checks run in a fixed precedence: null code, fail, ref, pass, then no-die. A code listed
        // as both pass and fail yields FAIL, and a code in no list also yields NONE.
        if (isNone)
        {
            return BinState.NONE;
        }else if(isFail) return BinState.FAIL;
        else if (isRef) return BinState.REF;
        else if (isPass) return BinState.PASS;
       else if(isNoDie) return BinState.NODIE;
        
        return BinState.NONE;
    }
}

public abstract class G85MapBase : WaferMapBase
{
    /// <summary>
    /// Deserialized map object kept for the G85 subclasses.
    /// </summary>
    protected MapSerialization.G85_0703.G85MapData G85Map;

    protected G85MapBase()
    {
    }
}

public abstract class E142MapBase : WaferMapBase
{
    /// <summary>
    /// Deserialized map object kept for the E142 subclasses.
    /// </summary>
    protected MapSerialization.E142.E142MapData E142Map;

    protected E142MapBase()
    {
    }
}
