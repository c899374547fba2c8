// Stand-in for the phone's MAUI platform: draws the current page as text, in visual order, with
// each tappable element, entry field and list numbered so a command can name it. Hidden elements
// are left out; a CollectionView's header and items are drawn through its ItemTemplate with their
// bindings, as a phone draws them.
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Phone;

internal sealed partial class Screen(List<object> targets)
{
    private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> Realized = new();

    // Names of the icon font's glyphs that stand alone on a tappable element.
    private static readonly Dictionary<string, string> IconNames = new()
    {
        ["\ue15b"] = "−", ["\ue145"] = "+", ["\uf0e2"] = "hỗ trợ", ["\ue5c4"] = "←", ["\ue5d4"] = "⋮",
    };

    public string Text { get; private init; } = "";

    public sealed record Row(SelectableItemsView List, object Item);

    public object? Find(int number) => number >= 1 && number <= targets.Count ? targets[number - 1] : null;

    public static Screen Draw(Page page)
    {
        var targets = new List<object>();
        var lines = new List<string> { $"=== {page.Title} ===" };
        lines.AddRange(Walk(page, targets, true));
        return new Screen(targets) { Text = string.Join(Environment.NewLine, lines) + Environment.NewLine };
    }

    private static List<string> Walk(Element element, List<object> targets, bool input)
    {
        if (element is VisualElement { IsVisible: false })
            return [];
        // An input-transparent element lets taps through; its children too, unless it stops the cascade.
        var self = input && element is not VisualElement { InputTransparent: true };
        if (!self && element.GetType().GetProperty("CascadeInputTransparent")?.GetValue(element) is true)
            input = false;
        var tappable = self && element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        string Number(object target)
        {
            targets.Add(target);
            return $"[{targets.Count}] ";
        }
        var prefix = tappable || (self && element is Button or ImageButton or InputView) ? Number(element) : "";

        List<string> lines = element switch
        {
            Label { TextDecorations: TextDecorations.Strikethrough } label => Words(label.Text).Select(t => $"~~{t}~~").ToList(),
            Label label => Words(label.FormattedText?.ToString() ?? label.Text),
            Button button => [IsFilled(button.BackgroundColor) ? $"[{button.Text}]" : $"({button.Text})"],
            ImageButton button => [$"({Describe(button.Source)})"],
            InputView field => [$"✎ {field.Placeholder}: {(field is Entry { IsPassword: true } ? new string('•', field.Text?.Length ?? 0) : field.Text)}"],
            Image image => image.Source is FontImageSource && !tappable ? [] : [$"<{Describe(image.Source)}>"],
            BoxView box => IsFilled(box.Color ?? box.BackgroundColor) ? ["▬"] : [],
            WebView web => Words(HtmlText((web.Source as HtmlWebViewSource)?.Html)),
            ItemsView list => DrawList(list, targets, input, Number),
            HorizontalStackLayout or StackLayout { Orientation: StackOrientation.Horizontal } =>
                Inline(Children(element).Select(c => Walk(c, targets, input))),
            Grid grid => Children(grid).GroupBy(c => Grid.GetRow((BindableObject)c)).OrderBy(g => g.Key)
                .SelectMany(row =>
                {
                    var cells = row.OrderBy(c => Grid.GetColumn((BindableObject)c)).Select(c => Walk(c, targets, input)).ToList();
                    return cells.Count(c => c.Count > 0) > 1 && cells.All(c => c.Count <= 2) ? Inline(cells) : cells.SelectMany(c => c);
                }).ToList(),
            _ => Children(element).SelectMany(c => Walk(c, targets, input)).ToList(),
        };
        if (prefix.Length > 0)
        {
            if (lines.Count == 0)
                lines.Add("");
            lines[0] = prefix + lines[0];
        }
        return lines;
    }

    private static List<string> DrawList(ItemsView list, List<object> targets, bool input, Func<object, string> number)
    {
        var lines = new List<string> { $"{number(list)}≡ danh sách" };
        // Only a View header is drawn; a string Header, which a MAUI list shows as text, gives
        // nothing here.
        if (list is StructuredItemsView { Header: View header })
            lines.AddRange(Walk(header, targets, input));
        var items = list.ItemsSource?.Cast<object>().ToList() ?? [];
        // Only a string EmptyView is drawn; a View set as EmptyView, which MAUI shows, is skipped
        // here.
        if (items.Count == 0 && list.EmptyView is string empty)
            lines.Add(empty);
        var rows = Realized.GetOrCreateValue(list);
        foreach (var item in items)
        {
            // Equal items share one row view here, while a MAUI list creates a cell for each
            // position.
            if (!rows.TryGetValue(item, out var row))
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                row = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                row.BindingContext = item;
                row.Parent = list;
                rows[item] = row;
            }
            var selectable = input && list is SelectableItemsView { SelectionMode: not SelectionMode.None };
            var head = selectable ? number(new Row((SelectableItemsView)list, item)) + "▸ " : "• ";
            var content = Walk(row, targets, input);
            lines.AddRange(content.Select((l, i) => "  " + (i == 0 ? head : new string(' ', head.Length)) + l));
        }
        return lines;
    }

    private static IEnumerable<Element> Children(Element element) =>
        ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>();

    private static List<string> Inline(IEnumerable<List<string>> cells)
    {
        var text = string.Join("  ", cells.SelectMany(c => c).Where(l => l.Length > 0));
        return text.Length > 0 ? [text] : [];
    }

    private static List<string> Words(string? text) => string.IsNullOrWhiteSpace(text) ? [] : [text.Trim()];

    private static bool IsFilled(Color? color) => color is not null && color.Alpha > 0;

    private static string Describe(ImageSource? source) => source switch
    {
        FontImageSource icon => IconNames.GetValueOrDefault(icon.Glyph) ?? $"icon U+{(int)icon.Glyph[0]:X4}",
        UriImageSource uri => $"ảnh {uri.Uri}",
        FileImageSource file => file.File,
        _ => "ảnh",
    };

    private static string HtmlText(string? html) =>
        html is null ? "" : Spaces().Replace(Tags().Replace(Styles().Replace(html, ""), " "), " ");

    [GeneratedRegex("<style.*?</style>", RegexOptions.Singleline)]
    private static partial Regex Styles();

    [GeneratedRegex("<[^>]*>")]
    private static partial Regex Tags();

    [GeneratedRegex(@"\s+")]
    private static partial Regex Spaces();
}
