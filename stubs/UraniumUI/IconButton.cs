// Stand-in for UraniumUI's IconButton (the UraniumUI package is not served here): an ImageButton
// whose font icon is drawn in IconColor.
namespace UraniumUI.Controls;

public class IconButton : ImageButton
{
    public static readonly BindableProperty IconColorProperty =
        BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconButton),
            propertyChanged: (bindable, _, _) => ((IconButton)bindable).ApplyIconColor());

    public IconButton()
    {
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == SourceProperty.PropertyName)
                ApplyIconColor();
        };
    }

    public Color IconColor
    {
        get => (Color)GetValue(IconColorProperty);
        set => SetValue(IconColorProperty, value);
    }

    private void ApplyIconColor()
    {
        if (Source is FontImageSource icon && IconColor is not null)
            icon.Color = IconColor;
    }
}
