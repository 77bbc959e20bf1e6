/*
 * Turns a wafer map file or string into die data by sniffing its format, picking the matching
 * parser and running it. ParseWaferMap reads the file and hands the text to ParseWaferMapContent.
 * That method records the chosen parser in WaferMap and, on success, the wrapped die list in
 * CurrentResult. LogicCenterX and LogicCenterY read that stored parser's layout. Parse failures
 * come back as Fail results rather than exceptions, and each caught exception is raised through
 * _logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAnalyzer.MapParser;
using DataAnalyzer.WaferMaps;

namespace DataAnalyzer;

/// <summary>
/// 晶圆图服务实现 - 核心业务逻辑
/// </summary>
public class WaferMapService :IWaferMapService
{
  

    public WaferMapBase WaferMap { get; set; }


    /// <summary>
    /// Updated only after a successful parse, so after a failed parse it still holds the previous
    /// result.
    /// </summary>
    public ServiceResult<IEnumerable<IDieData>> CurrentResult { get; private set; } //所有Die 


    /// <summary>
    /// Raised with the exception as sender and a message string as the event argument.
    /// </summary>
    public event EventHandler<object> _logger;

    #region IWaferMapService 接口实现

    /// <summary>
    /// 解析Wafer Map文件
    /// </summary>
    public ServiceResult<IEnumerable<IDieData>> ParseWaferMap(string filePath)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return ServiceResult<IEnumerable<IDieData>>.Fail("文件路径不能为空");

            if (!File.Exists(filePath))
                return ServiceResult<IEnumerable<IDieData>>.Fail($"文件不存在: {filePath}");

            // 读取文件内容
            string content;
            // A separate try here lets read failures report the path-specific message. Any later
            // exception, including an unrecognized format thrown by detection, is caught by the
            // outer handler.
            try
            {
                content = File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                _logger?.Invoke(ex, $"读取文件失败: {filePath}");
                return ServiceResult<IEnumerable<IDieData>>.Fail($"文件读取失败: {ex.Message}", ex);
            }

            // 检测文件格式
            var format = DetectFileFormat(content, Path.GetExtension(filePath));

            // 调用内容解析方法
            var result = ParseWaferMapContent(content, format);

        

            return result;
        }
        catch (Exception ex)
        {
            _logger?.Invoke(ex, $"解析晶圆图文件异常: {filePath}");
            return ServiceResult<IEnumerable<IDieData>>.Fail($"解析失败: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// 从内容字符串解析Wafer Map
    /// </summary>
    public ServiceResult<IEnumerable<IDieData>> ParseWaferMapContent(string content, FileFormat format = FileFormat.AutoDetect)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(content))
                return ServiceResult<IEnumerable<IDieData>>.Fail("文件内容为空");

            // 自动检测文件格式
            if (format == FileFormat.AutoDetect)
            {
                // Content markers are checked in a fixed order, and the first match wins. With an
                // empty extension there is no extension fallback, so content matching none of the
                // markers throws NotSupportedException, which the catch below turns into a Fail
                // result.
                format = DetectFileFormat(content, string.Empty);
            }
 
            // 根据格式选择解析器
            WaferMapBase parser = format switch
            {
                FileFormat.G85Xml => new SemiG85XmlWaferMapParser(),
                FileFormat.E142Xml => new E142XmlWaferMapParser(),
                FileFormat.Format11Txt => new Format11TxtWaferMapParser(),
                FileFormat.TxtOutput => new TxtOutputWaferMapParser(),
                FileFormat.TxtCsvList => new TxtCsvListWaferMapParser(),// CSV格式解析器                      
                
                _ => throw new NotSupportedException($"不支持的文件格式: {format}")
            };
            // Assigned before Parse runs, so a parser whose Parse returns false still replaces
            // WaferMap.
            WaferMap = parser;
            if (!parser.Parse(content))
            {
                return ServiceResult<IEnumerable<IDieData>>.Fail("文件格式解析失败");
            }

             
            // The result holds the parser's own DieDatas list, not a copy, so later changes to
            // that list show through it.
            CurrentResult = ServiceResult<IEnumerable<IDieData>>.Ok(parser.DieDatas);

            return CurrentResult;
        }
        catch (Exception ex)
        {
            _logger?.Invoke(ex, $"解析晶圆图内容异常");
            return ServiceResult<IEnumerable<IDieData>>.Fail($"内容解析失败: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// 生成Map数据字符串
    /// </summary>
    public string GeneratorMpa(FileFormat format)
    {
        // 根据格式选择解析器
        WaferMapBase parser = format switch
        {
            FileFormat.E142Xml => new E142XmlWaferMapParser(),
            FileFormat.TxtOutput => new TxtOutputWaferMapParser(),
            FileFormat.Format11Txt => new Format11TxtWaferMapParser(),
            FileFormat.G85Xml => new SemiG85XmlWaferMapParser(),
            _ => throw new NotSupportedException($"不支持的文件格式: {format}")
        };
        // A new parser is created on each call. TxtCsvList and AutoDetect have no case here and
        // throw NotSupportedException, which this method does not catch.
        return parser.Generate();

    }

    /// <summary>
    /// 自动检测文件格式
    /// </summary>
    private FileFormat DetectFileFormat(string content, string fileExtension)
    {
        // 根据文件内容特征判断格式
        if (content.Contains("urn:semi-org:xsd.E142-1.V1005.SubstrateMap"))
            return FileFormat.E142Xml;
        else if (content.Contains("NEW MAP") && content.Contains("END MAP"))
            return FileFormat.TxtOutput;
        else if (content.Contains("Format Version:1.1"))
            return FileFormat.Format11Txt;
        else if (content.Contains("SEMI G85") && content.Contains("</Map>"))
            return FileFormat.G85Xml;
        else if (content.Contains("X,Y,"))
            return FileFormat.TxtCsvList;

        // 根据文件扩展名判断
        return fileExtension.ToLower() switch
        {
            ".xml" => FileFormat.E142Xml,
            ".txt" => FileFormat.TxtOutput,
            _ => throw new NotSupportedException("无法识别的文件格式")
        };
    }


    #endregion


    /// <summary>
    /// Zero-based middle column: half the count, minus one when the count is even. Columns 9 gives
    /// 4-0=4, and Columns 10 gives 5-1=4. With no map or layout the nullable result falls back to
    /// 0.
    /// </summary>
    public int LogicCenterX => (WaferMap?.MapLayout?.Column / 2) - (WaferMap?.MapLayout?.Column%2==0? 1 : 0)??0;
    /// <summary>
    /// Same rule applied to Row: Row 7 gives 3, Row 8 gives 3.
    /// </summary>
    public int LogicCenterY => (WaferMap?.MapLayout?.Row / 2) - (WaferMap?.MapLayout?.Row % 2 == 0 ? 1 : 0) ?? 0;
}
