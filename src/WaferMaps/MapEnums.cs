namespace DataAnalyzer.WaferMaps;

/// <summary>
/// Die的Bin状态
/// </summary>
public enum BinState
{
    NONE,
    PASS,
    FAIL,
    REF,
    NODIE
}

/// <summary>
/// 原点位置
/// </summary>
public enum OriginLocation
{
    UpperLeft,
    UpperRight,
    LowerLeft,
    LowerRight
}

/// <summary>
/// 缺口(平边)方向
/// </summary>
public enum NotchDirection
{
    TOP,
    BOTTOM,
    LEFT,
    RIGHT
}

/// <summary>
/// E142坐标轴方向
/// </summary>
public enum AxisDirection
{
    UpLeft,
    UpRight,
    DownLeft,
    DownRight
}
