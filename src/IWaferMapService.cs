/*
 * Service contract for reading a wafer map from a file path or from text in a given or detected
 * format, and for producing a format's text.
 */
using System.Collections.Generic;
using DataAnalyzer.WaferMaps;

namespace DataAnalyzer;

/// <summary>
/// 晶圆图服务接口
/// </summary>
public interface IWaferMapService
{
    ServiceResult<IEnumerable<IDieData>> ParseWaferMap(string filePath);
    ServiceResult<IEnumerable<IDieData>> ParseWaferMapContent(string content, FileFormat format = FileFormat.AutoDetect);
    string GeneratorMpa(FileFormat format);
}
