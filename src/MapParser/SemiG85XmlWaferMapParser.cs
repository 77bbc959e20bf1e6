/*
 * Converts between SEMI G85 XML wafer maps and the wafer-map state inherited from G85MapBase.
 * Parse locates the Device element, trying the document's namespace and then plain names, and runs
 * three readers in a fixed order. ParseDeviceInfo sets the identifiers and creates MapLayout with
 * its MapLotInfo. ParseBinDefinitions fills BinDefinitions and the symbol lists on that
 * MapLotInfo. ParseWaferData turns the Row text into DieData entries and per-code counts. The
 * order matters because the second reader writes into the MapLotInfo the first one creates.
 * Generate rebuilds a Device and G85MapData from the same state and serializes them with
 * SerializeXml.
 */
using DataAnalyzer.MapSerialization.E142;
using DataAnalyzer.MapSerialization.G85_0703;
using DataAnalyzer.WaferMaps;
using System;
using System.Linq;
using System.Xml.Linq;

namespace DataAnalyzer.MapParser
{
    public class SemiG85XmlWaferMapParser : G85MapBase
    {
        /// <summary>
        /// Returns true on success. Every failure, including a missing Device, Data, Rows or
        /// Columns, is rethrown as a FormatException with the original as its inner exception.
        /// </summary>
        public override bool Parse(string content)
        {
            try
            {
                // 解析XML
                XDocument doc = XDocument.Parse(content);
                XNamespace ns = doc.Root.GetDefaultNamespace();

                // 如果是空命名空间，尝试使用默认的SEMI命名空间
                if (ns.NamespaceName == string.Empty)
                {
                    // A root without a namespace is given a fixed SEMI namespace. Each lookup
                    // below then falls back to unqualified names when the qualified search finds
                    // nothing.
                    ns = "http://www.semi.org";
                }

                // 获取Device节点
                XElement device = doc.Descendants(ns + "Device").FirstOrDefault();

                // 如果直接查找没有找到，尝试不带命名空间
                if (device == null)
                {
                    device = doc.Descendants("Device").FirstOrDefault();
                }

                if (device == null)
                    throw new FormatException("未找到Device节点");

                // 解析设备信息
                ParseDeviceInfo(device);

                // 解析Bin定义
                ParseBinDefinitions(device, ns);

                // 解析晶圆数据
                ParseWaferData(device, ns);

                return true;
            }
            catch (Exception ex)
            {
                throw new FormatException("SEMI G85 XML格式解析失败", ex);
            }
        }

        public override string Generate()
        {
            // Size and step values are written as their default ToString text. With no layout, all
            // four are null while Rows and Columns are 0.
            var device = new Device
            {
                ProductId = DeviceName,
                LotId = LotId,
                Rows = MapLayout?.Row ?? 0,
                Columns = MapLayout?.Column ?? 0,
                DeviceSizeX = MapLayout?.DieWidth.ToString(),
                DeviceSizeY = MapLayout?.DieHeight.ToString(),
                StepSizeX = MapLayout?.HorizontalSpacing.ToString(),
                StepSizeY = MapLayout?.VerticalSpacing.ToString()
            };
            // Bin definitions are copied field for field, so a parsed map keeps its codes,
            // qualities, counts and descriptions on output.
            device.Bins.AddRange(BinDefinitions.Values.Select(bin => new Bin
            {
                BinCode = bin.BinCode,
                BinQuality = bin.BinQuality,
                BinCount = bin.BinCount,
                BinDescription = bin.BinDescription
            }));
            // 无Die处填NullBin字符, 解析时会跳过
            device.Data.Rows.AddRange(GenerateBinCodeLines(device.NullBin).Select(row => new Row { Value = row }));

            // WaferId feeds the SubstrateId attribute and MapLotInfo.WaferId feeds the WaferId
            // attribute. This matches ParseDeviceInfo, which reads these two attributes from the
            // element that contains Device.
            G85Map = new G85MapData
            {
                SubstrateId = WaferId,
                WaferId = MapLayout?.MapLotInfo?.WaferId,
                Device = device
            };
            return SerializeXml(G85Map);
        }
     
        private void ParseDeviceInfo(XElement device)
        {
            // 解析基本信息 (SubstrateId和WaferId在Map节点上)
            WaferId = device.Parent?.Attribute("SubstrateId")?.Value;
            LotId = device.Attribute("LotId")?.Value;
            DeviceName = device.Attribute("ProductId")?.Value;

            // 解析矩阵大小
            int rows, columns;
            // Missing or unparsable Rows and Columns leave 0 here. ParseWaferData checks the same
            // attributes again and throws in that case.
            int.TryParse(device.Attribute("Rows")?.Value, out rows);
            int.TryParse(device.Attribute("Columns")?.Value, out columns);

            // 创建MapLayout
            MapLayout = new MapLayout
            {
                Column = columns,
                Row = rows
            };

            // 解析晶粒尺寸和步进
            string deviceSizeX = device.Attribute("DeviceSizeX")?.Value;
            string deviceSizeY = device.Attribute("DeviceSizeY")?.Value;
            string stepSizeX = device.Attribute("StepSizeX")?.Value;
            string stepSizeY = device.Attribute("StepSizeY")?.Value;

            double deviceWidth = 0;
            double deviceHeight = 0;
            double horizontalSpacing = 0;
            double verticalSpacing = 0;

            // Each size is parsed as a double; a missing or non-numeric value stays 0.
            if (!string.IsNullOrEmpty(deviceSizeX) && double.TryParse(deviceSizeX, out double dsx))
                deviceWidth = dsx;

            if (!string.IsNullOrEmpty(deviceSizeY) && double.TryParse(deviceSizeY, out double dsy))
                deviceHeight = dsy;

            if (!string.IsNullOrEmpty(stepSizeX) && double.TryParse(stepSizeX, out double ssx))
                horizontalSpacing = ssx;

            if (!string.IsNullOrEmpty(stepSizeY) && double.TryParse(stepSizeY, out double ssy))
                verticalSpacing = ssy;

            // 如果没有明确的间距值，使用芯片大小
            if (horizontalSpacing == 0 && deviceWidth > 0)
                horizontalSpacing = deviceWidth;

            // For example, DeviceSizeY="3" with StepSizeY absent or "0" gives a VerticalSpacing of
            // 3, while an explicit non-zero step is kept.
            if (verticalSpacing == 0 && deviceHeight > 0)
                verticalSpacing = deviceHeight;

            MapLayout.DieWidth = deviceWidth;
            MapLayout.DieHeight = deviceHeight;
            MapLayout.HorizontalSpacing = horizontalSpacing;
            MapLayout.VerticalSpacing = verticalSpacing;

            // 设置晶圆信息
            MapLayout.MapLotInfo = new MapLotInfo
            {
                WaferId = device.Parent?.Attribute("WaferId")?.Value,
                LotId = device.Attribute("LotId")?.Value
            };
        }

        private void ParseBinDefinitions(XElement device, XNamespace ns)
        {
            // Only direct Bin children of Device are read, first namespace-qualified and then
            // unqualified if none are found.
            var binElements = device.Elements(ns + "Bin");

            // 如果直接查找没有找到，尝试不带命名空间
            if (!binElements.Any())
            {
                binElements = device.Elements("Bin");
            }
            // 初始化列表 - 将成为最终的结果
            var passBins = new System.Collections.Generic.List<string>();
            var failBins = new System.Collections.Generic.List<string>();
            var noDieBins = new System.Collections.Generic.List<string>();
            var nullBins = new System.Collections.Generic.List<string>();
            var refBins = new System.Collections.Generic.List<string>();

            // 解析所有Bin元素
            foreach (var bin in binElements)
            {
                // Codes are sorted by the exact, case-sensitive BinQuality text "Pass", "Fail",
                // "No Die" or "Null". A Fail bin with code "Z" goes to the reference list instead
                // of the fail list. A bin with any other quality is only stored as a definition.
                string binCode = bin.Attribute("BinCode")?.Value;
                string binQuality = bin.Attribute("BinQuality")?.Value;

                // 根据BinQuality分类存储BinCode
                if (binQuality == "Pass")
                {
                    passBins.Add(binCode);
                }
                else if (binQuality == "Fail")
                {
                    if (binCode=="Z")
                    {
                        refBins.Add(binCode);
                    }
                    else
                    {
                        failBins.Add(binCode);
                    }
                }
                else if (binQuality == "No Die")
                {
                    noDieBins.Add(binCode);
                }
                else if (binQuality == "Null")
                {
                    nullBins.Add(binCode);
                }

                // 参数校验 + QC
                if (string.IsNullOrEmpty(binCode))
                {
                    continue;
                }
                // 同时将Bin定义存储到BinDefinitions字典中
                BinDefinition binDef = new BinDefinition
                {
                    BinCode = binCode,
                    BinCount = int.TryParse(bin.Attribute("BinCount")?.Value, out int count) ? count : 0,
                    BinQuality = bin.Attribute("BinQuality")?.Value,
                    BinDescription = bin.Attribute("BinDescription")?.Value
                };

                // A repeated BinCode replaces the earlier definition in the dictionary, so the
                // last one wins, and a non-numeric BinCount becomes 0.
                BinDefinitions[binCode] = binDef;
               
            }

            
            // These arrays replace any symbol lists MapLotInfo held before, so only the Bin
            // elements of this Device count.
            MapLayout.MapLotInfo.FallStr = failBins.ToArray();
            MapLayout.MapLotInfo.PassStr = passBins.ToArray();
            MapLayout.MapLotInfo.NullStr = nullBins.ToArray();
            MapLayout.MapLotInfo.RefStr = refBins.ToArray();
            MapLayout.MapLotInfo.NoDie = noDieBins.ToArray();
        }

        private void ParseWaferData(XElement device, XNamespace ns)
        {
            // 清空数据
            DieDatas.Clear();
            BinSummary.Clear();

            // 获取矩阵信息
            XAttribute rowsAttribute = device.Attribute("Rows");
            XAttribute colsAttribute = device.Attribute("Columns");
            XAttribute originLocationAttr = device.Attribute("OriginLocation");

            // Unlike ParseDeviceInfo, this step fails the parse when Rows or Columns is missing or
            // not an integer.
            if (rowsAttribute == null || colsAttribute == null ||
                !int.TryParse(rowsAttribute.Value, out int rows) || !int.TryParse(colsAttribute.Value, out int cols))
            {
                throw new FormatException("未找到Rows或Columns属性");
            }

            // 获取原点位置设置，默认为UpperLeft
            OriginLocation originLocation = OriginLocation.UpperLeft;
            if (originLocationAttr != null && Enum.TryParse<OriginLocation>(originLocationAttr.Value, out var location))
            {
                originLocation = location;
            }
            originLocation = OriginLocation.UpperLeft;

            // 查找Data节点
            XElement dataElement = device.Element(ns + "Data") ?? device.Element("Data");
            // The Data element and its Row children are each looked up namespace-qualified first,
            // then unqualified if absent.
            if (dataElement == null)
                throw new FormatException("未找到Data节点");

            // 获取所有行
            var rowElements = dataElement.Elements(ns + "Row").Any()
                ? dataElement.Elements(ns + "Row")
                : dataElement.Elements("Row");

            // 特殊Bin代码
            string noDieBinCode = device.Attribute("NoDieBin")?.Value ?? "W";
            // Without NoDieBin, NullBin or MarkBin attributes, these codes default to "W", "F" and
            // "Z".
            string nullBinCode = device.Attribute("NullBin")?.Value ?? "F";
            string markBin = device.Attribute("MarkBin")?.Value ?? "Z";

            // 行索引
            int actualRowIndex = 1;

            // 处理每行数据
            foreach (var rowElement in rowElements)
            {
                // 获取行数据（支持CDATA和普通文本）
                string rowData = GetRowData(rowElement);

                // Row elements with empty text are skipped without advancing actualRowIndex. Row
                // numbers therefore count only non-empty rows, and the next row takes the skipped
                // row's number.
                if (string.IsNullOrEmpty(rowData))
                    continue;

                // 处理这一行的每个字符
                for (int columnIndex = 1; columnIndex <= rowData.Length; columnIndex++)
                {
                    // Each character is one die code. columnIndex is one-based, so the first
                    // character becomes Column 1.
                    string binCode = rowData[columnIndex - 1].ToString();

                    // 跳过NullBin位置
                    if (binCode == nullBinCode)
                        continue;

                    int x = 0;
                    int y = 0;

                    switch (originLocation)
                    {
                        case OriginLocation.UpperLeft:
                            x = columnIndex - 1;
                            y = actualRowIndex - 1;
                            break;
                        case OriginLocation.LowerLeft:
                            x = columnIndex - 1;
                            y = rows - actualRowIndex;
                            break;
                        case OriginLocation.UpperRight:
                            x = cols - columnIndex;
                            y = actualRowIndex - 1;
                            break;
                        case OriginLocation.LowerRight:
                            x = cols - columnIndex;
                            y = rows - actualRowIndex;
                            break;
                    }

                    // X and Y come from the switch as zero-based values, while Column and Row keep
                    // the one-based file position. No-die codes still become DieData entries
                    // flagged IsEmpty, and the mark code sets IsMark.
                    DieData item = new DieData(x, y, binCode)
                    {
                        Column = columnIndex,
                        Row = actualRowIndex,
                        IsEmpty = binCode == noDieBinCode || binCode == nullBinCode,
                        BinState = ParseBinState(binCode),
                        IsMark = binCode == markBin,
                        BinCode = binCode
                    };

                    DieDatas.Add(item);

                    // 更新BinSummary统计
                    if (!BinSummary.ContainsKey(binCode))
                        BinSummary[binCode] = 0;

                    // BinSummary counts every kept code, including no-die and mark codes. With the
                    // default codes, rows "1W1" and "11" give 4 for "1" and 1 for "W".
                    BinSummary[binCode]++;
                }

                actualRowIndex++;  // 移动到下一行
            }

            int finalRowCount = actualRowIndex - 1;
            // A mismatch between the number of non-empty rows and the declared Rows only writes a
            // console warning and parsing still succeeds. For example, 2 non-empty rows under
            // Rows="3" yield dies for 2 rows.
            if (finalRowCount != rows)
            {
                Console.WriteLine($"警告：解析的行数({finalRowCount})与声明的行数({rows})不一致");
            }
        }

        /// <summary>
        /// Returns the CDATA text when CDATA is the Row's first child node. Otherwise it returns
        /// Value, which joins all text under the element, including CDATA that is not first.
        /// </summary>
        private string GetRowData(XElement rowElement)
        {
            // 处理CDATA
            XCData cdata = rowElement.FirstNode as XCData;
            if (cdata != null)
            {
                return cdata.Value;
            }

            // 普通文本
            return rowElement.Value;
        }
    }
}
