/*
 * Smoke test of navigation: the app opens on the products tab, switches to categories and back,
 * opens a product's detail with its similar products and manufacturer, and returns to the product
 * list.
 */
namespace DalraVia.Tests;

public class StartTests
{
    [Fact]
    public async Task StartsOnTheProductsTabThenSwitchesTabsOpensAProductAndGoesBack()
    {
        await using var app = await AppSession.Start();
        Assert.StartsWith("=== Sản phẩm ===", app.Screen);
        Assert.Contains("Hapacol Cảm Cúm", app.Screen);

        Assert.Contains("Vitamin & khoáng chất", app.Do("tab Categories"));
        app.Do("tab Product");
        Assert.Contains("Sản phẩm tương tự", app.Tap("Decolgen Forte"));
        Assert.Contains("United Pharma Việt Nam", app.Screen);
        Assert.StartsWith("=== Sản phẩm ===", app.Do("back"));
    }
}
