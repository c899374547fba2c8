/*
 * Covers the cart and orders tabs end to end: what they show, how quantity changes, removals,
 * checkout and cancelling reach the API, and how the order list filters and pages. Each test
 * starts its own session and API server, reads the server's side back through AppSession.Get and
 * CartQuantity, and reaches the error paths by cutting the network with Online(false).
 */
using System.Net.Http.Json;
using DalraVia.Views;

namespace DalraVia.Tests;

public class CartOrderTests
{
    [Fact]
    public async Task CartShowsItsLinesAndTotalAndRefreshLoadsItAgain()
    {
        await using var app = await AppSession.Start();

        app.Do("tab Cart");
        Assert.Contains("Canxi Nano D3", app.Screen);
        Assert.Contains("Traphaco", app.Screen);
        Assert.Contains("185,000 đ", app.Screen);
        Assert.Contains("(−)  2", app.Screen);
        // The seeded cart has one line of 2 at 185,000 đ, so the total is 2 × 185,000 = 370,000 đ.
        Assert.Contains("Tổng cộng  370,000 đ", app.Screen);

        // The line is added on the server directly, so only the refresh can bring it onto the
        // screen; the new total of 408,000 đ puts product 2 at 38,000 đ.
        await app.Post("/api/cart/update", new { product_id = 2, quantity = 1 });
        app.Do("refresh");
        Assert.Contains("Decolgen Forte", app.Screen);
        Assert.Contains("Tổng cộng  408,000 đ", app.Screen);
    }

    [Fact]
    public async Task QuickTapsInTheCartMakeOneUpdateOfTheLineAndMinusStopsAtOne()
    {
        await using var app = await AppSession.Start();
        app.Do("tab Cart");
        var minus = app.N("(−)");

        // Three taps in one command send only one update request, which takes the quantity from 2
        // to 1; the minus button goes no lower than 1.
        app.Do($"tap {minus}; tap {minus}; tap {minus}");

        Assert.Equal(1, app.Sent("POST /api/cart/update"));
        Assert.Equal(1, await app.CartQuantity(7));
        Assert.Contains("(−)  1", app.Screen);
        Assert.Contains("Tổng cộng  185,000 đ", app.Screen);
    }

    [Fact]
    public async Task RemovingTheLastLineEmptiesTheCartHereAndOnTheServer()
    {
        await using var app = await AppSession.Start();
        app.Do("tab Cart");

        app.Online(false);
        app.Tap("(❌)");
        Assert.Contains("[Lỗi] Không thể xoá sản phẩm: ", app.Log);
        Assert.Contains("Canxi Nano D3", app.Screen);
        // After the failed removal, the loading indicator must be hidden again.
        Assert.False(app.Loading);

        app.Online(true);
        app.Tap("(❌)");

        Assert.DoesNotContain("Canxi Nano D3", app.Screen);
        Assert.Contains("Giỏ hàng trống, tiếp tục mua hàng.", app.Screen);
        Assert.Contains("Tổng cộng  0 đ", app.Screen);
        Assert.Equal(0, await app.CartQuantity(7));
    }

    [Fact]
    public async Task ALineOpensItsProductDetailAndTheQuantityChangedThereComesBack()
    {
        await using var app = await AppSession.Start();
        app.Do("tab Cart");

        app.Tap("<ảnh");
        Assert.Contains("Còn hàng", app.Screen);
        // The after argument picks the first plus button below the line holding Thêm, the one on
        // the detail page.
        app.Tap("(+)", "Thêm");
        app.Do("back");

        // Back on the cart, the quantity shows 3 without a refresh, and the server holds 3, so a
        // change made on the detail page reaches both.
        Assert.Contains("(−)  3", app.Screen);
        Assert.Equal(3, await app.CartQuantity(7));
    }

    [Fact]
    public async Task CheckoutPlacesTheOrderWithItsNoteAndContinueShoppingGoesToProducts()
    {
        await using var app = await AppSession.Start();
        app.Do("tab Cart");

        app.Do($"type {app.N("✎ Ghi chú")} Giao buổi sáng");
        app.Tap("[Đặt hàng]");

        Assert.Contains("[Thông báo] Đặt hàng thành công!", app.Log);
        Assert.Contains("Xin cảm ơn quý khách. Đơn hàng đặt thành công.", app.Screen);
        Assert.Equal(0, (await app.Get("/api/cart")).GetProperty("data").GetArrayLength());
        // The first order in the list is taken as the one just placed.
        var order = (await app.Get("/api/orders")).GetProperty("data")[0];
        Assert.Equal("on hold", order.GetProperty("status").GetString());
        var detail = await app.Get($"/api/orders/{order.GetProperty("id")}");
        Assert.Equal("Giao buổi sáng", detail.GetProperty("orderNote").GetString());

        Assert.StartsWith("=== Sản phẩm ===", app.Tap("[Tiếp tục mua hàng]"));
    }

    [Fact]
    public async Task OrdersTabListsOrdersFiltersByStatusMarksTheTabAndPages()
    {
        await using var app = await AppSession.Start();

        app.Do("tab Orders");
        Assert.Contains("(Tất cả)  ▬", app.Screen);
        Assert.Contains("HD1006", app.Screen);
        Assert.Contains("Trạng thái  completed", app.Screen);
        Assert.Contains("Tổng đơn  98,000 đ", app.Screen);
        Assert.Contains("Thời gian  05/12/2025 07:45:00", app.Screen);
        Assert.DoesNotContain("HD1001", app.Screen);

        app.Tap("(Đã huỷ)");
        Assert.Contains("(Đã huỷ)  ▬", app.Screen);
        Assert.DoesNotContain("(Tất cả)  ▬", app.Screen);
        Assert.Contains("HD1002", app.Screen);
        Assert.DoesNotContain("HD1006", app.Screen);

        app.Tap("(Tất cả)");
        // Page 2 of the All list is held back 300 ms, and the filter switches to cancelled before
        // that page arrives; the late page must not be added to the cancelled list, so HD1001
        // stays off the screen.
        app.Slow = request => request.Query["page"] == "2";
        app.Do($"more {app.N("≡")}; tap {app.N("(Đã huỷ)")}");
        app.Slow = _ => false;
        Assert.Contains("HD1002", app.Screen);
        Assert.DoesNotContain("HD1001", app.Screen);

        app.Tap("(Tất cả)");
        app.Do($"more {app.N("≡")}");
        Assert.Contains("HD1001", app.Screen);
    }

    [Fact]
    public async Task CancellingAnOrderReloadsTheListWithItCancelled()
    {
        await using var app = await AppSession.Start();
        app.Do("tab Orders");

        app.Tap("(Huỷ đơn)", "HD1005");

        // Only the text after HD1005 is searched, so an order listed above it cannot satisfy the
        // check.
        Assert.Contains("cancelled", app.Screen[app.Screen.IndexOf("HD1005")..]);
        Assert.Equal("cancelled", (await app.Get("/api/orders/5")).GetProperty("orderInfo").GetProperty("status").GetString());

        app.Tap("(Huỷ đơn)", "HD1006");
        // HD1006, shown as completed, cannot be cancelled; its error text differs from the
        // connection failure logged offline below.
        Assert.Contains("[Lỗi] Không thể huỷ đơn hàng (OK)", app.Log);
        app.Online(false);
        app.Tap("(Huỷ đơn)", "HD1004");
        Assert.Contains("[Lỗi] Không thể huỷ đơn hàng: ", app.Log);
    }

    [Fact]
    public async Task OrderDetailShowsItsHeaderNoteAndOrderedAndDeliveredItems()
    {
        await using var app = await AppSession.Start();
        app.Do("tab Orders");

        // Row walks up from the line showing HD1003 to the nearest row marker, so the tap opens
        // that order's detail.
        app.Do($"tap {app.Row("HD1003")}");
        Assert.StartsWith("=== Chi tiết đơn hàng ===", app.Screen);
        Assert.Contains("HD1003  on delivery", app.Screen);
        Assert.Contains("563,000 đ", app.Screen);
        Assert.Contains("05/04/2025 03:05", app.Screen);
        Assert.Contains("Gọi điện trước khi giao.", app.Screen);
        // The ordered line is 2 × 189,000 = 378,000 đ; the delivered tab then lists 1 × 189,000 đ
        // of the same item.
        Assert.Contains("Sữa rửa mặt Cetaphil 125ml  Số lượng: 2  Tổng giá: 378,000 đ", app.Screen);

        app.Tap("(Đơn giao)");
        Assert.Contains("[Đơn giao]", app.Screen);
        Assert.Contains("Sữa rửa mặt Cetaphil 125ml  Số lượng: 1  Tổng giá: 189,000 đ", app.Screen);
        Assert.DoesNotContain("378,000 đ", app.Screen);

        app.Do("back");
        app.Do($"tap {app.Row("HD1003")}");
        Assert.StartsWith("=== Chi tiết đơn hàng ===", app.Screen);
    }

    [Fact]
    public async Task WithoutATokenTheCartAndOrdersTabsSayNotSignedIn()
    {
        await using var app = await AppSession.Start(token: null);

        // The log keeps every earlier message, so the count is taken before each tab and must grow
        // after it.
        int NotSignedIn() => app.Log.Split("[Lỗi] Chưa đăng nhập").Length - 1;
        var before = NotSignedIn();

        app.Do("tab Cart");
        Assert.True(NotSignedIn() > before);
        Assert.DoesNotContain("Canxi Nano D3", app.Screen);
        before = NotSignedIn();
        app.Do("tab Orders");
        Assert.True(NotSignedIn() > before);
        Assert.DoesNotContain("HD1006", app.Screen);
    }

    [Fact]
    public async Task CheckoutWithAnEmptyCartOrWithoutTheNetworkFails()
    {
        await using var app = await AppSession.Start();
        app.Do("tab Cart");
        app.Online(false);
        app.Tap("[Đặt hàng]");
        Assert.Contains("[Lỗi] Lỗi kết nối: ", app.Log);
        app.Online(true);

        await app.Post("/api/cart/remove", new { id = 1001 });
        app.Tap("[Đặt hàng]");

        Assert.Contains("[Lỗi] Đặt hàng thất bại. Vui lòng thử lại!", app.Log);
    }

    [Fact]
    public async Task AnOrderTheApiDoesNotHaveGivesThePageError()
    {
        await using var app = await AppSession.Start();

        // No order 999 exists, so the page's load gets a 404, and the message from HttpClient's
        // EnsureSuccessStatusCode is shown in the error alert.
        app.Open(() => new OrderDetailPage(999));

        Assert.Contains("[Lỗi] Có lỗi xảy ra: Response status code does not indicate success: 404", app.Log);
    }
}
