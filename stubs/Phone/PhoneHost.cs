// Stand-in for the phone's MAUI platform: starts the app through MauiProgram.CreateMauiApp(), opens
// its window, gives each element a plain handler, creates the current tab's page as a platform
// would, answers alerts, and carries out the typed taps; after each command it waits for the app
// to settle and draws the screen as text.
using System.Diagnostics;
using System.Reflection;
using DalraVia;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace Phone;

public sealed class PhoneHost : IDisposable
{
    private static readonly MethodInfo SendTapped =
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!;

    private readonly TextReader _input;
    private readonly TextWriter _output;
    private readonly ActivityListener _http;
    private int _requestsInFlight;
    private Screen _screen = new([]);
    private MauiContext _context = null!;
    private Shell _shell = null!;
    private readonly List<Task> _navigations = new();

    public UiThread Ui { get; } = new();

    /// <summary>Each HTTP request the app sent, as "METHOD /path", in the order their answers came.</summary>
    public List<string> Requests { get; } = new();

    /// <param name="userToken">What the sign-in left in secure storage; null when nobody signed in.</param>
    public PhoneHost(string? userToken, TextReader input, TextWriter output)
    {
        _input = input;
        _output = output;
        _http = new ActivityListener
        {
            ShouldListenTo = source => source.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData,
            ActivityStarted = _ => Interlocked.Increment(ref _requestsInFlight),
            ActivityStopped = activity =>
            {
                lock (Requests)
                    Requests.Add($"{activity.GetTagItem("http.request.method")} {new Uri((string)activity.GetTagItem("url.full")!).AbsolutePath}");
                Interlocked.Decrement(ref _requestsInFlight);
            },
        };
        ActivitySource.AddActivityListener(_http);

        // Like a phone's runtime, keep threads ready so that work handed to the pool (an HTTP
        // request's first steps) does not wait behind the threads this host blocks.
        ThreadPool.SetMinThreads(Math.Max(16, Environment.ProcessorCount), 16);
        var storage = new MemorySecureStorage(Ui);
        if (!string.IsNullOrEmpty(userToken))
            storage.SetAsync("user_token", userToken);
        var launcher = new PrintingLauncher(this);
        PrintingLauncher.SetDefault(typeof(SecureStorage), storage);
        PrintingLauncher.SetDefault(typeof(Launcher), launcher);
        PrintingLauncher.SetDefault(typeof(Share), launcher);
        DispatcherProvider.SetCurrent(Ui);

        Ui.Invoke(() =>
        {
            var app = MauiProgram.CreateMauiApp();
            _context = new MauiContext(new PlatformServices(app.Services, this));
            var application = app.Services.GetRequiredService<IApplication>();
            Attach((Element)application, new PlainElementHandler());
            var window = (Window)application.CreateWindow(null);
            Attach(window, new PlainElementHandler());
            _shell = (Shell)window.Page!;
            Attach(_shell, new PlainViewHandler());
            Application.Current!.PageAppearing += (_, page) => Attach(page, new PlainViewHandler());
            _shell.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Shell.CurrentState))
                    ShowCurrentTab();
            };
            ShowCurrentTab();
        });
        Settle();
    }

    public void Print(string line)
    {
        lock (_output)
            _output.WriteLine(line);
    }

    private void Attach(Element element, IElementHandler handler)
    {
        if (element.Handler is not null)
            return;
        handler.SetMauiContext(_context);
        element.Handler = handler;
    }

    /// <summary>A platform creates the page of the tab it shows; without one the Shell leaves that to us.</summary>
    private void ShowCurrentTab()
    {
        var content = _shell.CurrentItem.CurrentItem.CurrentItem;
        Attach(((IShellContentController)content).GetOrCreateContent(), new PlainViewHandler());
    }

    internal Task<bool> ShowAlert(Page page, AlertArguments alert)
    {
        Print($"[{alert.Title}] {alert.Message} ({alert.Accept ?? alert.Cancel})");
        return Task.FromResult(alert.Accept is not null);
    }

    /// <summary>Prints the sheet's buttons and takes the next input line, a button's text or number, as the choice.</summary>
    internal Task<string> ShowActionSheet(Page page, ActionSheetArguments sheet)
    {
        var buttons = sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).OfType<string>().ToList();
        Print($"[{sheet.Title}] " + string.Join("  ", buttons.Select((b, i) => $"({i + 1}) {b}")));
        var line = _input.ReadLine()?.Trim() ?? "";
        var choice = int.TryParse(line, out var n) && n >= 1 && n <= buttons.Count ? buttons[n - 1] : buttons.FirstOrDefault(b => b == line);
        Print($"> {choice ?? sheet.Cancel}");
        return Task.FromResult(choice ?? sheet.Cancel);
    }

    /// <summary>
    /// Waits until no work is queued on the UI thread, no app timer is due, no request is in flight,
    /// no navigation of the phone's own is under way and no work waits for a pool thread, for a while.
    /// </summary>
    public void Settle()
    {
        var quietSince = Stopwatch.StartNew();
        var deadline = Stopwatch.StartNew();
        while (quietSince.ElapsedMilliseconds < 150 && deadline.ElapsedMilliseconds < 15000)
        {
            Thread.Sleep(10);
            if (Ui.IsBusy || Volatile.Read(ref _requestsInFlight) > 0 || _navigations.Any(t => !t.IsCompleted) || ThreadPool.PendingWorkItemCount > 0)
                quietSince.Restart();
        }
        _navigations.Clear();
    }

    /// <summary>The current page drawn as text, its tappable elements numbered.</summary>
    public string Draw()
    {
        _screen = Ui.Invoke(() => Screen.Draw(CurrentPage));
        return _screen.Text;
    }

    public Page CurrentPage => Ui.Invoke(() => _shell.CurrentPage);

    /// <summary>
    /// Runs a line's commands, then waits for the app to settle and returns the screen. Commands
    /// joined by ";" run without a wait between them, as quick taps do, and their numbers are
    /// those of the screen before the line.
    /// </summary>
    public string Run(string line)
    {
        foreach (var command in line.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            Ui.Invoke(() => Execute(command));
        Settle();
        return Draw();
    }

    private void Execute(string command)
    {
        var parts = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var target = parts.Length > 1 && int.TryParse(parts[1], out var n) ? _screen.Find(n) : null;
        switch (parts[0])
        {
            case "tap": Tap(target); break;
            case "type" when target is InputView field: Type(field, parts.Length > 2 ? parts[2] : ""); break;
            case "search" when target is SearchBar bar: bar.OnSearchButtonPressed(); break;
            case "focus" when target is View view: ((IView)view).IsFocused = true; break;
            case "more" when target is ItemsView list: list.SendRemainingItemsThresholdReached(); break;
            case "refresh": Refresh(CurrentPage); break;
            case "back": _navigations.Add(_shell.Navigation.PopAsync()); break;
            case "tab" when parts.Length > 1: Tab(parts[1]); break;
            default: Print($"[?] {command}"); break;
        }
    }

    private void Tap(object? target)
    {
        switch (target)
        {
            case Button button: button.SendClicked(); break;
            case ImageButton button: button.SendClicked(); break;
            case Screen.Row row: row.List.SelectedItem = row.Item; break;
            case View view:
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    SendTapped.Invoke(tap, [view, null]);
                break;
            default: Print("[?] không có gì để chạm"); break;
        }
    }

    /// <summary>Types the text a key at a time, as a keyboard does; no text clears the field.</summary>
    private static void Type(InputView field, string text)
    {
        field.Text = "";
        for (var i = 1; i <= text.Length; i++)
            field.Text = text[..i];
    }

    private static void Refresh(Element element)
    {
        if (element is RefreshView refresh)
            refresh.IsRefreshing = true;
        foreach (var child in ((IElementController)element).LogicalChildren)
            Refresh(child);
    }

    private void Tab(string name)
    {
        var content = _shell.Items.SelectMany(i => i.Items).SelectMany(s => s.Items)
            .FirstOrDefault(c => c.Route == name);
        if (content is null)
        {
            Print($"[?] không có tab {name}");
            return;
        }
        _navigations.Add(_shell.GoToAsync($"//{content.Route}"));
    }

    /// <summary>Reads commands, one a line, and prints the screen after each.</summary>
    public void RunLoop()
    {
        Print(Draw());
        while (_input.ReadLine() is { } line && line.Trim() != "quit")
        {
            Print($"> {line}");
            Print(Run(line));
        }
    }

    public void Dispose()
    {
        _http.Dispose();
        Ui.Dispose();
    }
}
