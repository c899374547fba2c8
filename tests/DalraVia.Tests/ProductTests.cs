/*
 * Drives a full app session with scripted commands and checks the rendered screen text, the log
 * and per-endpoint request counts. Every test starts its own session, so counts include the
 * initial products load, and a null token covers the signed-out path.
 */
namespace DalraVia.Tests;

public class ProductTests
{
    [Fact]
    public async Task ProductsTabShowsAPageAtATimeWithCartQuantitiesAndStopsAfterTheLast()
    {
        await using var app = await AppSession.Start();
        Assert.Contains("Hapacol Cảm Cúm", app.Screen);
        Assert.Contains("Dược Hậu Giang", app.Screen);
        Assert.Contains("45,000 đ  Hóa đơn", app.Screen);
        Assert.DoesNotContain("Canxi Nano D3", app.Screen);

        // Request counts trace as 1 for the first page, then 2 and 3 for the two further pages;
        // the third "more" finds no page left and sends nothing.
        app.Do("more 2");
        // Slicing from the product name checks that this row shows the quantity already in the
        // cart.
        Assert.Contains("(−)  2", app.Screen[app.Screen.IndexOf("Canxi Nano D3")..]);
        app.Do("more 2");
        Assert.Contains("Gel trị mụn Acnes", app.Screen);
        app.Do("more 2");
        Assert.Equal(3, app.Sent("GET /api/products"));
    }

    [Fact]
    public async Task TypingSearchesOnceItPausesTheSearchButtonSearchesAndClearingShowsAll()
    {
        await using var app = await AppSession.Start();

        // Typing the whole word adds only one request to the initial load, so the search waits for
        // typing to pause instead of firing per keystroke.
        app.Do("type 1 vitamin");
        Assert.Equal(2, app.Sent("GET /api/products"));
        Assert.Contains("Vitamin C 500mg", app.Screen);
        Assert.Contains("Vitamin tổng hợp Multivitamin", app.Screen);
        Assert.DoesNotContain("Hapacol", app.Screen);

        app.Do("search 1");
        Assert.Equal(3, app.Sent("GET /api/products"));
        Assert.Contains("Vitamin C 500mg", app.Screen);
        Assert.DoesNotContain("Hapacol", app.Screen);

        Assert.Contains("Hapacol", app.Do("type 1"));

        // Searching after a second page has loaded starts again from the first page, so the row
        // from page two disappears.
        app.Do("more 2; search 1");
        Assert.Contains("Hapacol", app.Screen);
        Assert.DoesNotContain("Canxi Nano D3", app.Screen);
    }

    [Fact]
    public async Task QuickTapsOnARowMakeOneCartUpdateAndMinusStopsAtZero()
    {
        await using var app = await AppSession.Start();
        int plus = app.N("(+)", "Decolgen"), minus = app.N("(−)", "Decolgen");

        // Three plus taps and one minus from 0 net to 2, yet only one POST goes out, so quick taps
        // are merged into one cart update carrying the final quantity.
        app.Do($"tap {plus}; tap {plus}; tap {plus}; tap {minus}");
        Assert.Equal(1, app.Sent("POST /api/cart/update"));
        Assert.Equal(2, await app.CartQuantity(2));

        // Three minus taps from 2 would reach −1; the row and the cart both stop at 0.
        app.Do($"tap {minus}; tap {minus}; tap {minus}");
        Assert.Contains("(−)  0", app.Screen[app.Screen.IndexOf("Decolgen")..]);
        Assert.Equal(0, await app.CartQuantity(2));
    }

    [Fact]
    public async Task ProductDetailShowsPriceStockInvoiceAndPagedSimilarProducts()
    {
        await using var app = await AppSession.Start();

        app.Tap("Hapacol Cảm Cúm");
        Assert.Contains("39,000 đ  ~~45,000 đ~~", app.Screen);
        Assert.Contains("Hóa đơn", app.Screen);
        Assert.Contains("Còn hàng", app.Screen);
        Assert.Contains("[Thêm vào giỏ]", app.Screen);
        Assert.Contains("Tiffy Dey", app.Screen);
        app.Do("more 1");
        app.Do("more 1");
        Assert.Equal(2, app.Sent("GET /api/products/1/related"));

        // Opening a similar product replaces the detail: an out-of-stock item hides the add button
        // and lists the first product among its own similar items.
        app.Do($"tap {app.Row("Tiffy Dey")}");
        Assert.Contains("Tạm hết hàng", app.Screen);
        Assert.DoesNotContain("Thêm vào giỏ", app.Screen);
        Assert.Contains("Hapacol Cảm Cúm", app.Screen);
    }

    [Fact]
    public async Task DetailQuantityButtonsTypingAndAddToCartUpdateTheCartOncePerBurstAndTheRow()
    {
        await using var app = await AppSession.Start();
        app.Tap("Decolgen Forte");
        int plus = app.N("(+)", "Thêm"), minus = app.N("(−)", "Thêm"), field = app.N("✎", "Thêm");

        // Same batching as on the list row: from 0 the detail buttons net to 2 and send one POST.
        app.Do($"tap {plus}; tap {plus}; tap {plus}; tap {minus}");
        Assert.Equal(1, app.Sent("POST /api/cart/update"));
        Assert.Equal(2, await app.CartQuantity(2));

        // Typing 5 then tapping add leaves 6 in both the field and the cart, and going back shows
        // 6 on the list row too.
        app.Do($"type {field} 5");
        app.Tap("[Thêm vào giỏ]");
        Assert.Contains("[Thông báo] Sản phẩm đã được thêm vào giỏ hàng", app.Log);
        Assert.Contains("✎ : 6", app.Screen);
        Assert.Equal(6, await app.CartQuantity(2));

        app.Do("back");
        Assert.Contains("(−)  6", app.Screen[app.Screen.IndexOf("Decolgen")..]);
    }

    [Fact]
    public async Task ATypedQuantityThatIsNotANumberChangesNothing()
    {
        await using var app = await AppSession.Start();
        app.Tap("Decolgen Forte");

        // With non-numeric text the quantity stays where it was, so the add tap alone brings the
        // cart to 1 through a single POST.
        app.Do($"type {app.N("✎", "Thêm")} abc");
        app.Tap("[Thêm vào giỏ]");

        Assert.Equal(1, await app.CartQuantity(2));
        Assert.Equal(1, app.Sent("POST /api/cart/update"));
    }

    [Fact]
    public async Task ChoosingACategoryOpensItsProductsUnderItsName()
    {
        await using var app = await AppSession.Start();
        app.Do("tab Categories");

        app.Do($"tap {app.Row("Vitamin & khoáng chất")}");

        Assert.StartsWith("=== Vitamin & khoáng chất ===", app.Screen);
        Assert.Contains("Canxi Nano D3", app.Screen);
        Assert.DoesNotContain("Hapacol", app.Screen);

        app.Do("back");
        app.Do($"tap {app.Row("Vitamin & khoáng chất")}");
        Assert.StartsWith("=== Vitamin & khoáng chất ===", app.Screen);
    }

    [Fact]
    public async Task TheCategoriesSearchBarOpensTheSearchScreen()
    {
        await using var app = await AppSession.Start();
        app.Do("tab Categories");

        // Focusing the category tab's search field switches to the search screen.
        Assert.StartsWith("=== Tìm kiếm ===", app.Do("focus 1"));
        app.Do("type 1 Kem");

        Assert.Contains("Kem dưỡng ẩm Nivea Soft", app.Screen);
        Assert.Contains("Kem chống nắng Sunplay SPF50", app.Screen);
        Assert.DoesNotContain("Hapacol", app.Screen);
    }

    [Fact]
    public async Task WithoutATokenTheProductsTabSaysNotSignedIn()
    {
        await using var app = await AppSession.Start(token: null);

        Assert.Contains("[Lỗi] Chưa đăng nhập", app.Log);
        Assert.DoesNotContain("Hapacol", app.Screen);
    }
}
