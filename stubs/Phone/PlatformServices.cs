// Stand-in for the phone's MAUI platform: handlers with a MauiContext for the app's elements, the
// alerts and action sheets, and the platform services the pages call (secure storage, launcher,
// share sheet).
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace Phone;

/// <summary>A handler for Application and Window, with no platform element behind it.</summary>
internal sealed class PlainElementHandler() : ElementHandler<IElement, object>(new PropertyMapper<IElement>())
{
    protected override object CreatePlatformElement() => new();
}

/// <summary>A handler for pages and other views, with no platform view behind it.</summary>
internal sealed class PlainViewHandler() : ViewHandler<IView, object>(new PropertyMapper<IView>())
{
    protected override object CreatePlatformView() => new();
}

/// <summary>The app's services, plus the alert and action sheet that the platform answers.</summary>
internal sealed class PlatformServices(IServiceProvider app, PhoneHost phone) : IServiceProvider, IKeyedServiceProvider
{
    public object? GetService(Type serviceType) => app.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => new Func<Page, AlertArguments, Task<bool>>(phone.ShowAlert),
        "Microsoft.Maui.Controls.DisplayActionSheet" => new Func<Page, ActionSheetArguments, Task<string>>(phone.ShowActionSheet),
        _ => (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
    };

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for key {serviceKey}.");
}

/// <summary>Secure storage kept in memory; like a phone's keystore it answers later, here in a later turn of the UI thread.</summary>
internal sealed class MemorySecureStorage(UiThread ui) : ISecureStorage
{
    private readonly Dictionary<string, string> _values = new();

    public Task<string?> GetAsync(string key) => Later(() => _values.GetValueOrDefault(key));

    public Task SetAsync(string key, string value) => Later(() => _values[key] = value);

    public bool Remove(string key) => _values.Remove(key);

    public void RemoveAll() => _values.Clear();

    private Task<T> Later<T>(Func<T> read)
    {
        var answer = new TaskCompletionSource<T>();
        ui.Enqueue(() => answer.SetResult(read()));
        return answer.Task;
    }
}

/// <summary>The launcher and the share sheet: each prints what it was handed.</summary>
internal sealed class PrintingLauncher(PhoneHost phone) : ILauncher, IShare
{
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        phone.Print($"[mở] {uri}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request) => OpenAsync(new Uri(request.File!.FullPath));

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);

    public Task RequestAsync(ShareTextRequest request)
    {
        phone.Print($"[chia sẻ] {request.Title}: {request.Text ?? request.Uri}");
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareFileRequest request) => RequestAsync(new ShareTextRequest(request.File!.FullPath, request.Title!));

    public Task RequestAsync(ShareMultipleFilesRequest request) =>
        RequestAsync(new ShareTextRequest(string.Join(", ", request.Files!.Select(f => f.FullPath)), request.Title!));

    /// <summary>Essentials take a platform's implementation through an internal SetDefault.</summary>
    public static void SetDefault(Type essential, object implementation) =>
        essential.GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);
}
