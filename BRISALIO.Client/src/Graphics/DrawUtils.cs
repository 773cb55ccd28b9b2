using System.Drawing;
using BRISALIO.Client.Models;

namespace BRISALIO.Client.Graphics;

/// <summary>
/// The fonts, texts and colours of the train numbers and delays on the panel graph.
/// </summary>
internal static class DrawUtils
{
    private static readonly Brush LateBrush = new SolidBrush(Color.FromArgb(245, 59, 87));
    private static readonly Brush OnTimeBrush = new SolidBrush(Color.FromArgb(5, 196, 107));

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

    /// <summary>
    /// Writes the train's number just above and right of <paramref name="at"/>.
    /// </summary>
    public static void DrawTrainNumber(System.Drawing.Graphics g, string number, PointF at, Brush brush)
    {
        g.DrawString(number, TrainFont, brush, at.X + 4, at.Y - TrainFont.Height - 2);
    }

    /// <summary>
    /// Writes the delay in minutes just below and right of <paramref name="at"/>: red when late, green otherwise.
    /// </summary>
    public static void DrawDelay(System.Drawing.Graphics g, int delay, PointF at)
    {
        string text = delay > 0 ? "+" + delay : delay.ToString();
        g.DrawString(text, DelayFont, delay > 0 ? LateBrush : OnTimeBrush, at.X + 4, at.Y + 2);
    }

    /// <summary>
    /// The colour of a train's line by its category; other trains take the theme's foreground.
    /// </summary>
    public static Color GetCategoryColor(TrainCategory? category, Color foreground) => category switch
    {
        TrainCategory.Ex => Color.FromArgb(245, 59, 87),
        TrainCategory.Os => Color.FromArgb(15, 188, 249),
        TrainCategory.Sv => Color.FromArgb(255, 168, 1),
        _ => foreground,
    };

    /// <summary>
    /// The System.Drawing colour of a WPF solid brush, as ThemeColors hands them out.
    /// </summary>
    public static Color ToDrawingColor(System.Windows.Media.Brush brush)
    {
        System.Windows.Media.Color c = ((System.Windows.Media.SolidColorBrush)brush).Color;
        return Color.FromArgb(c.A, c.R, c.G, c.B);
    }
}
