/*
 * Tests the XML round trip of PanelData, its pixel size derived from point spacing, and the order
 * SemiNumericComparer gives to strings.
 */
using System.Xml.Serialization;
using BRISALIO.Client;
using BRISALIO.Client.Models;

public class PanelDataTests
{
    [Fact]
    public void PanelData_SurvivesXmlAsPanelHelperSavesIt()
    {
        var data = new PanelData("A - B", [new PanelPoint("A", "AA", PointType.MainStation, 10) { ID = 1, IsHighlighted = true },
            new PanelPoint("B", "BB", PanelPoint.GetPointType(PointType.Junction), 6)]) { TimeScale = 20 };
        var serializer = new XmlSerializer(typeof(PanelData));
        var stream = new MemoryStream();

        serializer.Serialize(stream, data);
        stream.Position = 0;
        var read = (PanelData)serializer.Deserialize(stream)!;

        // The first point's ID is expected not to survive serialization, while IsHighlighted does.
        // The second point's type from GetPointType(Junction) is expected to read back as
        // Junction, with IsVisible true by default.
        Assert.Equal(("A - B", 10, 20), (read.Name, read.StationScale, read.TimeScale));
        Assert.Equal(["AA", "BB"], read.Points.Select(x => x.SimrailID));
        Assert.Equal((PointType.Junction, 6, true), (read.Points[1].Type, read.Points[1].Space, read.Points[1].IsVisible));
        Assert.True(read.Points[0].IsHighlighted);
        Assert.Null(read.Points[0].ID);
    }

    [Fact]
    public void PanelHeight_CountsKnownVisiblePointsOnly()
    {
        var data = new PanelData("P", [new PanelPoint("A", "AA", PointType.Station, 10) { ID = 1 },
            new PanelPoint("B", "BB", PointType.Station, 5),
            new PanelPoint("C", "CC", PointType.Station, 4) { ID = 3, IsVisible = false },
            new PanelPoint("D", "DD", PointType.Station, 2) { ID = 4 }]);

        // B has no ID and C is hidden, so only A (space 10) and D (space 2) count: the height is
        // expected to be TOP plus 12 spaces of 10 pixels each.
        Assert.Equal(PanelData.TOP + (10 + 2) * 10, data.PanelHeight);
        Assert.Equal(PanelData.MINUTES * 14, data.PanelWidth);
    }

    [Fact]
    public void SemiNumericComparer_PutsNumbersFirstInNumericOrder()
    {
        List<string> numbers = ["RE 5", "1402", "95", "ab", "10311", "AA"];

        numbers.Sort(new SemiNumericComparer());

        // All-digit strings come first by numeric value (95, 1402, 10311), then the rest as AA,
        // ab, RE 5.
        Assert.Equal(["95", "1402", "10311", "AA", "ab", "RE 5"], numbers);
    }
}
