namespace DataAnalyzer.WaferMaps;

/// <summary>
/// Die数据类
/// </summary>
public class DieData : IDieData
{
    public DieData()
    {
    }

    public DieData(int x, int y, string binCode)
    {
        BinCode = binCode;
        X = x;
        Y = y;
    }


    public int Row { get; set; }
    public int Column { get; set; }

    /// <summary>
    /// 芯片X坐标
    /// </summary>
    public int X { get; set; }

    /// <summary>
    /// 芯片Y坐标
    /// </summary>
    public int Y { get; set; }

    /// <summary>
    /// 是否空白
    /// </summary>
    public bool IsEmpty { get; set; }

    /// <summary>
    /// 是否有标识符
    /// </summary>
    public bool IsMark { get; set; }

    /// <summary>
    /// BinCode
    /// </summary>
    public string BinCode { get; set; }

    /// <summary>
    /// 数值
    /// </summary>
    public double Value { get; set; }

    public BinState BinState { get; set; }

    public override string ToString()
    {
        // Gives the zero-based grid position, e.g. "3_7", not the one-based Column and Row.
        return $"{X}_{Y}";
    }
}
