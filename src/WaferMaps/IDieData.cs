/*
 * Per-die contract: position as both Row/Column and X/Y, empty and mark flags, bin code, value and
 * bin state.
 */
namespace DataAnalyzer.WaferMaps;

/// <summary>
/// Die数据接口
/// </summary>
public interface IDieData
{
    int Row { get; set; }
    int Column { get; set; }
    int X { get; set; }
    int Y { get; set; }
    bool IsEmpty { get; set; }
    bool IsMark { get; set; }
    string BinCode { get; set; }
    double Value { get; set; }
    BinState BinState { get; set; }
}
