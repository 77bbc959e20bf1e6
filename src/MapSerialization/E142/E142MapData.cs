/*
 * Defines the XmlSerializer model for an E142 substrate map. A MapData root in the E142 namespace
 * holds layouts, substrates and substrate maps, and each map carries an Overlay with a BinCodeMap
 * of bin definitions and bin-code rows. E142XmlWaferMapParser.Generate fills these objects and
 * serializes them. Its Parse reads the resulting element and attribute names through LINQ to XML
 * rather than through these classes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataAnalyzer.MapSerialization.E142
{
    [XmlRoot("MapData", Namespace = "urn:semi-org:xsd.E142-1.V1005.SubstrateMap")]
    public class E142MapData
    {
        /// <summary>
        /// The lists start non-null so that object initializers can add to them with
        /// collection-initializer syntax, as Generate does for Layouts, Substrates and
        /// SubstrateMaps.
        /// </summary>
        [XmlArray("Layouts")]
        [XmlArrayItem("Layout")]
        public List<Layout> Layouts { get; set; } = new List<Layout>();

        [XmlArray("Substrates")]
        [XmlArrayItem("Substrate")]
        public List<Substrate> Substrates { get; set; } = new List<Substrate>();

        [XmlArray("SubstrateMaps")]
        [XmlArrayItem("SubstrateMap")]
        public List<SubstrateMap> SubstrateMaps { get; set; } = new List<SubstrateMap>();

        /// <summary>
        /// Written as an attribute that holds a fixed timestamp string unless the caller sets it.
        /// </summary>
        [XmlAttribute("generationTime")]
        public string GenerationTime { get; set; } = "2025-10-24T16:56:00";
    }

    public class Layout
    {
        [XmlAttribute("LayoutId")]
        public string LayoutId { get; set; }
        /// <summary>
        /// X为列数, Y为行数
        /// </summary>
        public Coordinates Dimension { get; set; }
        /// <summary>
        /// Properties without an XML attribute, such as Dimension and ProductId, are written as
        /// child elements. That is where ParseWaferInfo and ParseSubstrateInfo look for them.
        /// </summary>
        public string ProductId { get; set; }
    }

    public class Coordinates
    {
        [XmlAttribute("X")]
        public int X { get; set; }

        [XmlAttribute("Y")]
        public int Y { get; set; }
    }

    public class BinCodeMap
    {
        [XmlArray("BinDefinitions")]
        [XmlArrayItem("BinDefinition")]
        public List<BinDefinition> BinDefinitions { get; set; } = new List<BinDefinition>();

        /// <summary>
        /// XmlElement on a list writes each string as its own BinCode element with no wrapper, one
        /// per row. These are the elements ParseDieItems collects.
        /// </summary>
        [XmlElement("BinCode")]
        public List<string> BinCodes { get; set; } = new List<string>();
    }

    public class BinDefinition
    {
        [XmlAttribute("BinCode")]
        public string BinCode { get; set; }

        [XmlAttribute("BinCount")]
        public int BinCount { get; set; }

        [XmlAttribute("BinQuality")]
        public string BinQuality { get; set; }

        [XmlAttribute("BinDescription")]
        public string BinDescription { get; set; }
    }

    public class Overlay
    {
        [XmlAttribute("MapName")]
        public string MapName { get; set; }
        public BinCodeMap BinCodeMap { get; set; }
        [XmlArray("ReferenceDevices")]
        [XmlArrayItem("ReferenceDevice")]
        public List<ReferenceDevice> ReferenceDevices { get; set; } = new List<ReferenceDevice>();
    }

    public class Position
    {
        [XmlAttribute("X")]
        public int X { get; set; }

        [XmlAttribute("Y")]
        public int Y { get; set; }
    }
    public class ReferenceDevice
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
        public Coordinates Coordinates { get; set; }
        public Position Position { get; set; }
    }
    public class StepSize
    {
        [XmlAttribute("X")]
        public int X { get; set; }

        [XmlAttribute("Y")]
        public int Y { get; set; }
    }

    public class Substrate
    {
        [XmlAttribute("SubstrateType")]
        public string SubstrateType { get; set; }
        [XmlAttribute("SubstrateId")]
        public string SubstrateId { get; set; }
        /// <summary>
        /// LotId is written as a child element, not an attribute, which matches the LotId element
        /// ParseSubstrateInfo reads.
        /// </summary>
        public string LotId { get; set; }
        public string SupplierName { get; set; }
    }
    public class SubstrateMap
    {
        [XmlAttribute("SubstrateId")]
        public string SubstrateId { get; set; }

        [XmlAttribute("SubstrateType")]
        public string SubstrateType { get; set; } = "Wafer";

        /// <summary>
        /// Unless set, every substrate map declares an UpperLeft origin and a DownRight axis
        /// direction; Generate leaves both at these values.
        /// </summary>
        [XmlAttribute("OriginLocation")]
        public string OriginLocation { get; set; } = "UpperLeft";

        [XmlAttribute("AxisDirection")]
        public string AxisDirection { get; set; } = "DownRight";

        [XmlAttribute("LayoutSpecifier")]
        public string LayoutSpecifier { get; set; }
        [XmlElement("Overlay")]
        public Overlay Overlay { get; set; }
    }
}
