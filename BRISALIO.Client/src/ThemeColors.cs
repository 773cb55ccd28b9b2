/*
 * Maps each Theme value to a foreground and a background brush by using the enum's byte as an
 * array index, so the arrays' order must match the enum's values. Apply writes the pair into the
 * application's resources under fixed keys, and the extension methods read the same arrays for the
 * client's current theme.
 */
using System.Windows;
using System.Windows.Media;
using BRISALIO.Client.Models;

namespace BRISALIO.Client;

/// <summary>
/// The colours of the client, and the theme brushes that App's resources hold.
/// </summary>
internal static class ThemeColors
{
    public const string FOREGROUND_KEY = "SystemControlForegroundBaseHighBrush";
    public const string BACKGROUND_KEY = "ApplicationBackgroundBrush";

    public static readonly Brush MintyGreen = Frozen(Color.FromRgb(11, 232, 129));
    public static readonly Brush VibrantYellow = Frozen(Color.FromRgb(255, 211, 42));
    public static readonly Brush SpiroDiscoBall = Frozen(Color.FromRgb(15, 188, 249));
    public static readonly Brush HintOfElusiveBlue = Frozen(Color.FromRgb(210, 218, 226));

    /// <summary>
    /// Index 0 is Light, 1 Gray, 2 Dark; a theme value outside 0 to 2 throws
    /// IndexOutOfRangeException here or in Apply.
    /// </summary>
    private static readonly Brush[] _backgrounds =
        [Brushes.White, Frozen(Color.FromRgb(128, 142, 155)), Frozen(Color.FromRgb(30, 39, 46))];
    private static readonly Brush[] _foregrounds =
        [Brushes.Black, Frozen(Color.FromRgb(30, 39, 46)), Brushes.White];

    /// <summary>
    /// Puts the theme's brushes into App's resources, where the windows look them up.
    /// </summary>
    public static void Apply(Theme theme)
    {
        Application.Current.Resources[FOREGROUND_KEY] = _foregrounds[(byte)theme];
        Application.Current.Resources[BACKGROUND_KEY] = _backgrounds[(byte)theme];
    }

    public static Brush GetBackgroundColor(this ClientData data) => _backgrounds[(byte)data.Theme];

    public static Brush GetForegroundColor(this ClientData data) => _foregrounds[(byte)data.Theme];

    /// <summary>
    /// A frozen brush cannot be changed and can be used from any thread.
    /// </summary>
    private static Brush Frozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }
}
