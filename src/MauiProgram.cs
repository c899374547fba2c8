/*
 * Builds the MAUI app, with App as its entry class and the UraniumUI controls registered.
 */
using UraniumUI;

namespace DalraVia;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseUraniumUI();
        return builder.Build();
    }
}
