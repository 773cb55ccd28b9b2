using System.Xml.Serialization;

namespace BRISALIO.Client.Models;

/// <summary>
/// A panel: a named route of points with its scales. Saved and opened as XML by PanelHelper.
/// </summary>
public class PanelData
{
    /// <summary>Height of the time axis above the first station line.</summary>
    public const int TOP = 150;
    /// <summary>Minutes shown across the panel.</summary>
    public const int MINUTES = 500;

    public PanelData()
    {
    }

    public PanelData(string name, List<PanelPoint> points)
    {
        Name = name;
        Points = points;
    }

    public string Name { get; set; } = string.Empty;
    public List<PanelPoint> Points { get; set; } = [];
    public int StationScale { get; set; } = 10;
    public int TimeScale { get; set; } = 14;

    /// <summary>The height of the station rows: the known, visible points, each below the one before.</summary>
    [XmlIgnore]
    public int PanelHeight => TOP + Points.Where(x => x.IsVisible && x.ID != null).Sum(x => x.Space * StationScale);

    [XmlIgnore]
    public int PanelWidth => MINUTES * TimeScale;
}

public class PanelPoint
{
    public PanelPoint()
    {
    }

    public PanelPoint(string name, string simrailId, PointType type, int space)
    {
        Name = name;
        SimrailID = simrailId;
        Type = type;
        Space = space;
    }

    public string Name { get; set; } = string.Empty;
    public string SimrailID { get; set; } = string.Empty;
    public PointType Type { get; set; }
    /// <summary>The space below this point, in units of the panel's station scale.</summary>
    public int Space { get; set; } = 10;
    public bool IsVisible { get; set; } = true;
    public bool IsHighlighted { get; set; }

    /// <summary>The server's station ID, looked up when the panel opens.</summary>
    [XmlIgnore]
    public int? ID { get; set; }

    public static PointType GetPointType(PointType type) => type;
}
