// Stand-in for the MPowerKit.TabView package (not served here): a header for each TabViewItem and
// the selected item's content below them; the first item starts selected and a tapped header
// selects its item.
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MPowerKit.TabView;

public enum HeaderBarAlignment
{
    Top,
}

[ContentProperty(nameof(TabViewItems))]
public class TabView : ContentView
{
    public static readonly BindableProperty SelectedHeaderBackgroundColorProperty =
        BindableProperty.Create(nameof(SelectedHeaderBackgroundColor), typeof(Color), typeof(TabView),
            Colors.LightGray, propertyChanged: (bindable, _, _) => ((TabView)bindable).ShowSelected());

    private readonly HorizontalStackLayout _headers = new();
    private readonly Grid _contents = new();
    private TabViewItem? _selected;

    public TabView()
    {
        TabViewItems.CollectionChanged += OnItemsChanged;
        Content = new VerticalStackLayout { Children = { _headers, _contents } };
    }

    public ObservableCollection<TabViewItem> TabViewItems { get; } = new();

    /// <summary>
    /// This stub stores the value but never reads it, so the headers always sit above the contents.
    /// MPowerKit.TabView places the header bar according to this value.
    /// </summary>
    public HeaderBarAlignment HeaderBarAlignment { get; set; }

    public Color SelectedHeaderBackgroundColor
    {
        get => (Color)GetValue(SelectedHeaderBackgroundColorProperty);
        set => SetValue(SelectedHeaderBackgroundColorProperty, value);
    }

    private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (TabViewItem item in e.NewItems ?? Array.Empty<TabViewItem>())
        {
            var header = new Button { Text = item.Header, BackgroundColor = Colors.Transparent, TextColor = Colors.Black };
            header.Clicked += (_, _) => Select(item);
            _headers.Children.Add(header);
            _contents.Children.Add(item);
        }
        Select(_selected ?? TabViewItems.FirstOrDefault());
    }

    private void Select(TabViewItem? item)
    {
        _selected = item;
        ShowSelected();
    }

    private void ShowSelected()
    {
        for (var i = 0; i < TabViewItems.Count; i++)
        {
            var selected = TabViewItems[i] == _selected;
            TabViewItems[i].IsVisible = selected;
            ((Button)_headers.Children[i]).BackgroundColor = selected ? SelectedHeaderBackgroundColor : Colors.Transparent;
        }
    }
}

public class TabViewItem : ContentView
{
    public string Header { get; set; } = "";
}
