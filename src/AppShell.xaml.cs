/*
 * The app's root Shell; its constructor only loads the matching XAML.
 */
namespace DalraVia;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
