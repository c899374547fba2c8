// Stand-in for UraniumUI.Icons.MaterialSymbols (not served here): {icons:MaterialSymbols Icon=Name}
// gives a font image of that Material Symbols icon.
namespace UraniumUI.Icons.MaterialSymbols;

[ContentProperty(nameof(Icon))]
public class MaterialSymbolsExtension : IMarkupExtension<ImageSource>
{
    // Code points of the Material Symbols font for the icons the pages name.
    private static readonly Dictionary<string, string> Glyphs = new()
    {
        ["ArrowBack"] = "\ue5c4",
        ["MoreVert"] = "\ue5d4",
    };

    public string Icon { get; set; } = "";

    public ImageSource ProvideValue(IServiceProvider serviceProvider) =>
        new FontImageSource { FontFamily = "MaterialSymbolsOutlined", Glyph = Glyphs[Icon] };

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
