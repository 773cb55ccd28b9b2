using System.Drawing;

namespace BRISALIO.Client.Graphics;

/// <summary>
/// The fonts of the train numbers and delays on the panel graph.
/// </summary>
internal static class DrawUtils
{
    public static Font TrainFont { get; private set; } = new(FontFamily.GenericSansSerif, 12, GraphicsUnit.Pixel);
    public static Font DelayFont { get; private set; } = new(FontFamily.GenericSansSerif, 10, GraphicsUnit.Pixel);

    public static void SetTrainFontSize(int size)
    {
        TrainFont = new Font(FontFamily.GenericSansSerif, size, GraphicsUnit.Pixel);
    }

    public static void SetDelayFontSize(int size)
    {
        DelayFont = new Font(FontFamily.GenericSansSerif, size, GraphicsUnit.Pixel);
    }
}
