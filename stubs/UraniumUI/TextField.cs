// Stand-in for UraniumUI.Material's TextField (the UraniumUI package is not served here):
// an entry field built on MAUI's Entry, with the members this app's pages set.
namespace UraniumUI.Material.Controls;

public class TextField : Entry
{
    public static readonly BindableProperty AccentColorProperty =
        BindableProperty.Create(nameof(AccentColor), typeof(Color), typeof(TextField), Colors.Blue);

    public static readonly BindableProperty BorderColorProperty =
        BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(TextField), Colors.Gray);

    public static readonly BindableProperty PaddingProperty =
        BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(TextField), default(Thickness));

    /// <summary>The floating title, shown as the entry's placeholder.</summary>
    public string Title
    {
        get => Placeholder;
        set => Placeholder = value;
    }

    public Color AccentColor
    {
        get => (Color)GetValue(AccentColorProperty);
        set => SetValue(AccentColorProperty, value);
    }

    public Color BorderColor
    {
        get => (Color)GetValue(BorderColorProperty);
        set => SetValue(BorderColorProperty, value);
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }
}
