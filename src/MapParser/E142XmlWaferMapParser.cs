/*
 * Reads an E142 substrate-map XML string into the wafer-map state inherited from E142MapBase, and
 * writes that state back out as E142 XML. Parse loads the document once and takes the root's
 * default namespace. It passes both to four private readers in turn: layout size, then substrate
 * and product identifiers, then bin definitions, then the bin-code rows, which go to the base
 * ParseBinCodeMap. Generate works the other way: it fills an E142MapData object from the same
 * fields and serializes it with the base SerializeXml.
 */
using DataAnalyzer.MapSerialization.E142;
using DataAnalyzer.WaferMaps;
using System;
using System.Linq;
using System.Xml.Linq;

namespace DataAnalyzer.MapParser
{
    public class E142XmlWaferMapParser : E142MapBase
    {
        /// <summary>
        /// Returns true on success and never returns false. Any failure, including a malformed
        /// document or the absence of any non-blank BinCode row, is rethrown as a FormatException
        /// that carries the original exception as its inner exception.
        /// </summary>
        public override bool Parse(string content)
        {
            try
            {
                XDocument doc = XDocument.Parse(content);
                XNamespace ns = doc.Root?.GetDefaultNamespace() ?? XNamespace.None;

                ParseWaferInfo(doc, ns);
                ParseSubstrateInfo(doc, ns);
                ParseBinDefinitions(doc, ns);
                ParseDieItems(doc, ns);

                return true;
            }
            catch (Exception ex)
            {
                throw new FormatException("E142 XML格式解析失败", ex);
            }
        }

        private void ParseWaferInfo(XDocument doc, XNamespace ns)
        {
            // Only the Layout whose LayoutId is exactly "DeviceLayout" is used, which is the same
            // id Generate writes. If no such Layout exists, MapLayout keeps whatever value it
            // already had.
            var deviceLayout = doc.Descendants(ns + "Layout")
                .FirstOrDefault(x => x.Attribute("LayoutId")?.Value == "DeviceLayout");

            if (deviceLayout != null)
            {
                // Dimension: X为列数, Y为行数
                var dimension = deviceLayout.Element(ns + "Dimension");
                // A missing or non-numeric X or Y becomes 0, so a Dimension of X="20" Y="abc"
                // gives 20 columns and 0 rows.
                MapLayout = new MapLayout
                {
                    Column = int.TryParse(dimension?.Attribute("X")?.Value, out int columns) ? columns : 0,
                    Row = int.TryParse(dimension?.Attribute("Y")?.Value, out int rows) ? rows : 0,
                    MapLotInfo = new MapLotInfo()
                };
            }
        }

        public override string Generate()
        {
            E142Map = new E142MapData
            {
                Layouts =
                {
                    new Layout
                    {
                        LayoutId = "DeviceLayout",
                        Dimension = new Coordinates { X = MapLayout?.Column ?? 0, Y = MapLayout?.Row ?? 0 },
                        ProductId = DeviceName
                    }
                },
                Substrates = { new Substrate { SubstrateType = "Wafer", SubstrateId = WaferId, LotId = LotId } },
                SubstrateMaps =
                {
                    new SubstrateMap
                    {
                        SubstrateId = WaferId,
                        LayoutSpecifier = "DeviceLayout",
                        Overlay = new Overlay
                        {
                            MapName = "BinCodeMap",
                            BinCodeMap = new BinCodeMap
                            {
                                BinDefinitions = BinDefinitions.Values.ToList(),
                                BinCodes = GenerateBinCodeLines(".").ToList()
                            }
                        }
                    }
                }
            };
            return SerializeXml(E142Map);
        }

        private void ParseSubstrateInfo(XDocument doc, XNamespace ns)
        {
            // Only the first Substrate element is read, taking its SubstrateId attribute and LotId
            // child element as the Substrate class serializes them. ProductId is taken from the
            // first such element anywhere in the document.
            var substrate = doc.Descendants(ns + "Substrate").FirstOrDefault();

           
            WaferId = substrate?.Attribute("SubstrateId")?.Value;
            LotId = substrate?.Element(ns + "LotId")?.Value;
            DeviceName = doc.Descendants(ns + "ProductId").FirstOrDefault()?.Value;
        }

        private void ParseDieItems(XDocument doc, XNamespace ns)
        {
            // 获取单值数据
            var binCodeLines = doc.Descendants(ns + "BinCode")
                .Select(x => x.Value.Trim())
                .Where(x => !string.IsNullOrEmpty(x))
                .ToArray();

            // Each BinCode element's trimmed text is one row. Blank elements are dropped before
            // this count, so a map whose rows are all empty fails here.
            if (binCodeLines.Length == 0)
                throw new FormatException("未找到有效的BinCode数据");

            // 使用基类的标准化方法
            ParseBinCodeMap(binCodeLines);
        }

        private void ParseBinDefinitions(XDocument doc, XNamespace ns)
        {
            var binDefinitions = doc.Descendants(ns + "BinDefinition");
            foreach (var bin in binDefinitions)
            {
                
                string binCode = bin.Attribute("BinCode")?.Value;
                // Definitions without a BinCode attribute are skipped. A repeated code replaces
                // the earlier definition, so the last one in document order wins, and a
                // non-numeric BinCount becomes 0.
                if (string.IsNullOrEmpty(binCode)) continue;

                
                var binDef = new MapSerialization.E142.BinDefinition
                {
                    BinCode = binCode,
                    BinCount = int.TryParse(bin.Attribute("BinCount")?.Value, out int count) ? count : 0,
                    BinQuality = bin.Attribute("BinQuality")?.Value,
                    BinDescription = bin.Attribute("BinDescription")?.Value
                };
                BinDefinitions[binCode] = binDef;
                
            }
        }
    }
}
