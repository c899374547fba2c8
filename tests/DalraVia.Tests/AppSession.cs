using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Phone;
using ShopApi;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalraVia.Tests;

/// <summary>
/// The app as it starts on the stand-in phone, against the API stand-in in this process, driven
/// by the phone's own commands.
/// </summary>
public sealed class AppSession : IAsyncDisposable
{
    public const string Token = "demo-token-123";

    private readonly WebApplication _api;
    private readonly HttpClient _client = new();
    private readonly StringWriter _log = new();

    private AppSession(WebApplication api, string? token, string input)
    {
        _api = api;
        Environment.SetEnvironmentVariable("API_BASE_URL", ShopServer.Address(api));
        _client.BaseAddress = new Uri(ShopServer.Address(api));
        _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
        Phone = new PhoneHost(token, new StringReader(input), _log);
        Screen = Phone.Draw();
    }

    public PhoneHost Phone { get; }

    /// <summary>The screen after the last command.</summary>
    public string Screen { get; private set; }

    /// <summary>What the phone printed besides the screens: alerts, the launcher, the share sheet.</summary>
    public string Log => _log.ToString();

    /// <param name="input">The lines an action sheet reads.</param>
    public static async Task<AppSession> Start(string? token = Token, string input = "")
    {
        var api = ShopServer.Build(0);
        AppSession? session = null;
        api.Use(async (context, next) =>
        {
            if (session?.Slow(context.Request) == true)
                await Task.Delay(300);
            await next();
        });
        await api.StartAsync();
        return session = new AppSession(api, token, input);
    }

    public string Do(string command) => Screen = Phone.Run(command);

    /// <summary>The number the screen gives the element drawn as <paramref name="text"/>, after the first line holding <paramref name="after"/>.</summary>
    public int N(string text, string? after = null)
    {
        var lines = Screen.Split('\n');
        var start = after is null ? 0 : Array.FindIndex(lines, l => l.Contains(after));
        var pattern = new Regex(@"\[(\d+)\] " + Regex.Escape(text));
        var match = lines.Skip(Math.Max(start, 0)).Select(l => pattern.Match(l)).FirstOrDefault(m => m.Success)
            ?? throw new Xunit.Sdk.XunitException($"No '{text}' on the screen:\n{Screen}");
        return int.Parse(match.Groups[1].Value);
    }

    /// <summary>The number of the list row that shows <paramref name="text"/>.</summary>
    public int Row(string text)
    {
        var lines = Screen.Split('\n');
        var at = Array.FindIndex(lines, l => l.Contains(text));
        if (at < 0) throw new Xunit.Sdk.XunitException($"No row {text}:\n{Screen}");
        var row = lines.Take(at + 1).Reverse().Select(l => Regex.Match(l, @"\[(\d+)\] ▸")).First(m => m.Success);
        return int.Parse(row.Groups[1].Value);
    }

    public string Tap(string text, string? after = null) => Do($"tap {N(text, after)}");

    /// <summary>Pushes a page the app's own screens do not open, as its caller would, and waits for it to settle.</summary>
    public T Open<T>(Func<T> create) where T : Page
    {
        var page = Phone.Ui.Invoke(create);
        Phone.Ui.Invoke(() => { _ = Shell.Current.Navigation.PushAsync(page); });
        Do("");
        return page;
    }

    /// <summary>Which requests the API stand-in answers only after a pause, as over a slow network.</summary>
    public Func<HttpRequest, bool> Slow { get; set; } = _ => false;

    /// <summary>Cuts the phone off from the API, or puts it back: its requests then fail to connect.</summary>
    public void Online(bool online) =>
        Environment.SetEnvironmentVariable("API_BASE_URL", online ? ShopServer.Address(_api) : "http://localhost:1");

    /// <summary>Whether the current page's loading indicator shows.</summary>
    public bool Loading => Phone.Ui.Invoke(() => Phone.CurrentPage.FindByName<ActivityIndicator>("loadingIndicator").IsVisible);

    /// <summary>How many times the app sent this request, e.g. "POST /api/cart/update".</summary>
    public int Sent(string request) => Phone.Requests.Count(r => r == request);

    /// <summary>A GET on the API stand-in as the signed-in user.</summary>
    public async Task<JsonElement> Get(string path) => await _client.GetFromJsonAsync<JsonElement>(path);

    /// <summary>A POST on the API stand-in as the signed-in user.</summary>
    public async Task Post(string path, object body) => (await _client.PostAsJsonAsync(path, body)).EnsureSuccessStatusCode();

    /// <summary>The quantity the API stand-in's cart holds for a product, 0 when it has no line.</summary>
    public async Task<int> CartQuantity(int productId) =>
        (await Get("/api/cart")).GetProperty("data").EnumerateArray()
            .Where(l => l.GetProperty("productId").GetInt32() == productId)
            .Select(l => l.GetProperty("quantity").GetInt32()).SingleOrDefault();

    public async ValueTask DisposeAsync()
    {
        Phone.Dispose();
        await _api.StopAsync();
        await _api.DisposeAsync();
    }
}
