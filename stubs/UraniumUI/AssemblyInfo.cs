// Stand-in for the UraniumUI packages (not served here): the XAML namespaces the pages declare,
// and the MauiAppBuilder extension MauiProgram calls, which also load this assembly before a
// page needs its XAML namespaces.
[assembly: XmlnsDefinition("http://schemas.enisn-projects.io/dotnet/maui/uraniumui", "UraniumUI.Controls")]
[assembly: XmlnsDefinition("http://schemas.enisn-projects.io/dotnet/maui/uraniumui/material", "UraniumUI.Material.Controls")]
[assembly: XmlnsDefinition("uranium-https://www.nuget.org/packages/UraniumUI.Icons.MaterialSymbols/", "UraniumUI.Icons.MaterialSymbols")]

namespace UraniumUI
{
    public static class MauiAppBuilderExtensions
    {
        public static MauiAppBuilder UseUraniumUI(this MauiAppBuilder builder) => builder;
    }
}
