/*
 * Defines the object shape that XmlSerializer reads and writes for a G85 wafer map. A Map root
 * carries wafer-level attributes and one Device. The Device's attributes describe the lot, die
 * geometry and bin conventions, and its children are reference devices, bin definitions and a Data
 * block of text rows. Values set in the property initializers are written out unless a caller
 * replaces them, and collections start empty so callers can add to them without null checks.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using DataAnalyzer.MapSerialization.E142;

namespace DataAnalyzer.MapSerialization.G85_0703;

/// <summary>
/// Root and type share one XML namespace, so a document whose Map element lacks it will not
/// deserialize into this type.
/// </summary>
[XmlRoot("Map", Namespace = "http://www.semi.org")]
[XmlType(Namespace = "http://www.semi.org")]
[System.Serializable]
public class G85MapData
{
    [XmlAttribute("WaferId")]
    public string WaferId { get; set; }
    
    [XmlAttribute("SubstrateId")]
    public string SubstrateId { get; set; }
    
    [XmlAttribute("SubstrateType")]
    public string SubstrateType { get; set; } = "Wafer";
    
    [XmlAttribute("FormatRevision")]
    public string FormatRevision { get; set; } = "SEMI G85-0703";
    
    /// <summary>
    /// Created eagerly, so serializing a fresh instance still emits an empty Device element.
    /// </summary>
    [XmlElement("Device")]
    public Device Device { get; set; } = new Device();
}

public class Device
{
    [XmlAttribute("ProductId")]
    public string ProductId { get; set; }
    
    [XmlAttribute("LotId")]
    public string LotId { get; set; }
    
    [XmlAttribute("WaferSize")]
    public string WaferSize { get; set; }
    
    [XmlAttribute("DeviceSizeX")]
    public string DeviceSizeX { get; set; }
    
    [XmlAttribute("DeviceSizeY")]
    public string DeviceSizeY { get; set; }
    
    [XmlAttribute("StepSizeX")]
    public string StepSizeX { get; set; }
    
    [XmlAttribute("StepSizeY")]
    public string StepSizeY { get; set; }
    
    /// <summary>
    /// Rows and Columns are ints, so they are always written, as 0 when unset; string attributes
    /// left null are omitted by XmlSerializer.
    /// </summary>
    [XmlAttribute("Rows")]
    public int Rows { get; set; }
    
    [XmlAttribute("Columns")]
    public int Columns { get; set; }
    
    [XmlAttribute("FrameId")]
    public string FrameId { get; set; }
    
    [XmlAttribute("SupplierName")]
    public string SupplierName { get; set; }
    
    [XmlAttribute("OriginLocation")]
    public string OriginLocation { get; set; }
    
    [XmlAttribute("Orientation")]
    public string Orientation { get; set; } = "0";
    
    [XmlAttribute("CreateDate")]
    public string CreateDate { get; set; }
    
    [XmlAttribute("BinType")]
    public string BinType { get; set; } = "Ascii";
    
    [XmlAttribute("NoDieBin")]
    public string NoDieBin { get; set; } = "W";
    
    [XmlAttribute("NullBin")]
    public string NullBin { get; set; } = "F";
    
    [XmlAttribute("GoodDevices")]
    public int GoodDevices { get; set; }
    
    [XmlAttribute("MapType")]
    public string MapType { get; set; } = "Array";
    
    [XmlAttribute("Status")]
    public string Status { get; set; } = "ENG";
    
    /// <summary>
    /// The C# name differs from the XML attribute name; a rename must keep the attribute string
    /// unchanged.
    /// </summary>
    [XmlAttribute("eMapRevisionNumber")]
    public string RevisionNumber { get; set; } = "2";

    /// <summary>
    /// XmlElement on a list writes each item as a sibling element directly under Device, with no
    /// wrapping list element.
    /// </summary>
    [XmlElement("ReferenceDevice")]
    public List<ReferenceDevice> ReferenceDevices { get; set; } = new List<ReferenceDevice>();
    
    [XmlElement("Bin")]
    public List<Bin> Bins { get; set; } = new List<Bin>();
    
    [XmlElement("Data")]
    public Data Data { get; set; } = new Data();
}

public class Bin 
{
    [XmlAttribute("BinCode")]
    public string BinCode { get; set; }
    
    [XmlAttribute("BinQuality")]
    public string BinQuality { get; set; }
    
    [XmlAttribute("BinCount")]
    public int BinCount { get; set; }
    
    [XmlAttribute("BinDescription")]
    public string BinDescription { get; set; }
}

public class Data 
{
    [XmlAttribute("MapName")]
    public string MapName { get; set; }
    
    [XmlAttribute("MapVersion")]
    public string MapVersion { get; set; }

    [XmlElement("Row")]
    public List<Row> Rows { get; set; } = new List<Row>();
}

public class Row
{
    /// <summary>
    /// XmlText makes each row's string the element's inner text rather than an attribute or child.
    /// </summary>
    [XmlText]
    public string Value { get; set; }
}
