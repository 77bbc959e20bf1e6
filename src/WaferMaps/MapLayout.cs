/*
 * Holds grid dimensions, origin, axis and notch settings, die size and spacing, and the lot info
 * whose code lists drive bin classification.
 */
using System;

namespace DataAnalyzer.WaferMaps;

public class MapLayout
{
    public MapLotInfo MapLotInfo { get; set; }
    public int Column;
    public int Row;
    public OriginLocation OriginLocation;
    public AxisDirection AxisDirection;
    public int ReferenceCoordinatesX;
    public int ReferenceCoordinatesY;
    public NotchDirection NotchDirection;
    
    public double DieWidth { get;  set; }
    public double DieHeight { get;  set; }
    public double HorizontalSpacing { get;  set; }
    public double VerticalSpacing { get;  set; }
}

/// <summary>
/// mapLot相关信息,
/// - 无论是文件解析还是对外输出,均用此对象,   
/// </summary>
public class MapLotInfo 
{
    public string LotId { get; set; }=string.Empty; // 批号
    public  string WaferId { get; set; }=string.Empty; // 晶圆ID
    /// <summary>
    /// These arrays default to empty so ParseBinState can search them without null checks. In that
    /// lookup, each list is compared with the die's bin code string.
    /// </summary>
    public string[] PassStr { get; set; } = Array.Empty<string>(); // G85 BinQuality
    public string[] FallStr { get; set; } = Array.Empty<string>(); // G85 BinQuality
    public string[] RefStr { get; set; } = Array.Empty<string>(); // G85 BinQuality
    public string[] NullStr { get; set; } = Array.Empty<string>(); // G85 BinCode 
    public string[] NoDie { get ; set; } = Array.Empty<string>(); // G85 BinCode 
}
