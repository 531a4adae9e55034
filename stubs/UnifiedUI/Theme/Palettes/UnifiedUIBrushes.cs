// Stand-in for UnifiedUI.Theme.Palettes.UnifiedUIBrushes: the resource keys of the theme's brushes (Theme/Theme.xaml).
namespace UnifiedUI.Theme.Palettes
{
    public static class UnifiedUIBrushes
    {
        public const string BackgroundBrush = "BackgroundBrush";
        public const string BackgroundSubLevel2Brush = "BackgroundSubLevel2Brush";
        public const string ForegroundBrush = "ForegroundBrush";
    }
}
