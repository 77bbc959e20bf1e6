namespace DataAnalyzer;

/// <summary>
/// Wafer Map文件格式
/// </summary>
public enum FileFormat
{
    AutoDetect,
    G85Xml,
    E142Xml,
    Format11Txt,
    TxtOutput,
    TxtCsvList
}
