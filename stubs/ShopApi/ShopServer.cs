// Stand-in for the shop's web API, written from what the app's pages send and read.
// Every reply is computed from the in-memory Store (seeded from seed.json) and the request.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace ShopApi;

public static class ShopServer
{
    const int ProductPageSize = 6, OrderPageSize = 5;

    /// <summary>Builds a server on 127.0.0.1:port (0 = any free port) with a fresh copy of the seed data.</summary>
    public static WebApplication Build(int port)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        // Vietnamese text (and "&") goes out as plain UTF-8, not as \uXXXX escapes.
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping);
        var app = builder.Build();
        Map(app, Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        return app;
    }

    /// <summary>The bound base address, e.g. "http://127.0.0.1:43123" (call after StartAsync).</summary>
    public static string Address(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First().TrimEnd('/');

    static void Map(WebApplication app, Store store)
    {
        // One request at a time, so handlers can change the lists without locks.
        var gate = new SemaphoreSlim(1);
        app.Use(async (ctx, next) => { await gate.WaitAsync(); try { await next(); } finally { gate.Release(); } });

        User Me(HttpContext ctx) => UserOf(ctx, store)!;
        Product ProductById(int id) => store.Products.First(p => p.Id == id);

        var api = app.MapGroup("/api");
        var auth = api.MapGroup("").AddEndpointFilter(async (ctx, next) =>
            UserOf(ctx.HttpContext, store) is null ? Error(401, "Unauthenticated.") : await next(ctx));

        // ---- Catalogue (open; a valid token only fills in cart quantities) ----
        api.MapGet("/categories", () => new { categories = store.Categories.Select(c => new { c.Id, c.Name }) });

        api.MapGet("/products", (HttpContext ctx) => ProductList(store.Products, ctx, store, true));

        api.MapGet("/categories/{id:int}/products", (int id, HttpContext ctx) =>
            store.Categories.Any(c => c.Id == id)
                ? ProductList(store.Products.Where(p => p.CategoryId == id), ctx, store, true)
                : Error(404, "Không tìm thấy danh mục."));

        api.MapGet("/products/{id:int}/related", (int id, HttpContext ctx) =>
            store.Products.FirstOrDefault(p => p.Id == id) is { } product
                ? ProductList(store.Products.Where(p => p.CategoryId == product.CategoryId && p.Id != id), ctx, store, false)
                : Error(404, "Không tìm thấy sản phẩm."));

        // ---- Cart ----
        auth.MapGet("/cart", (HttpContext ctx) => new
        {
            data = Me(ctx).Cart.Select(l =>
            {
                var p = ProductById(l.ProductId);
                return new
                {
                    l.Id, l.ProductId, ProductName = p.Name, p.Manufacturer, ProductImage = p.Image,
                    Price = p.EffectivePrice, l.Quantity, p.Invoice, p.Status,
                };
            }).ToList(),
        });

        // The cart page names the line by its own id; the product pages name the product by
        // product_id.
        auth.MapPost("/cart/update", async (HttpContext ctx) =>
        {
            var user = Me(ctx);
            var body = await BodyOf(ctx.Request);
            if (Int(body, "quantity") is not int quantity) return Error(422, "Thiếu số lượng.");
            CartLine? line;
            int productId;
            if (Int(body, "id") is int lineId)
            {
                line = user.Cart.FirstOrDefault(l => l.Id == lineId);
                if (line is null) return Error(404, "Không tìm thấy sản phẩm trong giỏ hàng.");
                productId = line.ProductId;
            }
            else if (Int(body, "product_id") is int pid)
            {
                if (!store.Products.Any(p => p.Id == pid)) return Error(404, "Không tìm thấy sản phẩm.");
                productId = pid;
                line = user.Cart.FirstOrDefault(l => l.ProductId == pid);
            }
            else return Error(422, "Thiếu mã sản phẩm.");

            if (quantity <= 0)
            {
                if (line is not null) user.Cart.Remove(line);
                return Results.Ok(new { success = true, id = (int?)null, productId, quantity = 0 });
            }
            if (line is null) user.Cart.Add(line = new CartLine { Id = store.NextCartLineId(), ProductId = productId });
            line.Quantity = quantity;
            return Results.Ok(new { success = true, id = (int?)line.Id, productId, quantity });
        });

        auth.MapPost("/cart/remove", async (HttpContext ctx) =>
        {
            var user = Me(ctx);
            var id = Int(await BodyOf(ctx.Request), "id");
            var line = user.Cart.FirstOrDefault(l => l.Id == id);
            if (line is null) return Error(404, "Không tìm thấy sản phẩm trong giỏ hàng.");
            user.Cart.Remove(line);
            return Results.Ok(new { success = true, id = line.Id, message = "Đã xoá sản phẩm khỏi giỏ hàng." });
        });

        // ---- Orders ----
        auth.MapPost("/order/submit", async (HttpContext ctx) =>
        {
            var user = Me(ctx);
            var body = await BodyOf(ctx.Request);
            if (user.Cart.Count == 0) return Error(400, "Giỏ hàng trống.");
            var id = store.NextOrderId();
            var order = new Order
            {
                Id = id, InvoiceId = $"HD{1000 + id}", Status = "on hold", Note = Str(body, "note") ?? "",
                CreatedAt = DateTime.UtcNow,
                Items = user.Cart.Select(l =>
                {
                    var p = ProductById(l.ProductId);
                    return new OrderLine { ProductName = p.Name, Image = p.Image, Quantity = l.Quantity, UnitPrice = p.EffectivePrice };
                }).ToList(),
            };
            user.Orders.Add(order);
            user.Cart.Clear();
            return Results.Ok(new { success = true, orderId = id, invoiceId = order.InvoiceId, totalSales = order.TotalSales });
        });

        auth.MapGet("/orders", (HttpContext ctx) =>
        {
            string? status = ctx.Request.Query["status"];
            var orders = Me(ctx).Orders
                .Where(o => string.IsNullOrEmpty(status) || o.Status == status)
                .OrderByDescending(o => o.CreatedAt).ThenByDescending(o => o.Id);
            var (items, page, last) = Paged(orders, ctx.Request, OrderPageSize);
            return new
            {
                data = items.Select(o => new { o.Id, o.InvoiceId, o.Status, o.TotalSales, o.CreatedAt }).ToList(),
                currentPage = page,
                lastPage = last,
            };
        });

        auth.MapGet("/orders/{id}", (string id, HttpContext ctx) =>
        {
            var order = int.TryParse(id, out var n) ? Me(ctx).Orders.FirstOrDefault(o => o.Id == n) : null;
            if (order is null) return Error(404, "Không tìm thấy đơn hàng.");
            var root = $"{ctx.Request.Scheme}://{ctx.Request.Host}/";
            return Results.Ok(new
            {
                orderInfo = new { invoice_id = order.InvoiceId, status = order.Status, total_sales = order.TotalSales, created_at = order.CreatedAt },
                orderNote = order.Note,
                orderProduct = order.Items.Select(i => new { i.ProductName, i.Image, i.Quantity, i.Total }).ToList(),
                exportDetails = order.Exported.Select(i => new { i.ProductName, Image = root + i.Image, i.Quantity, i.Total }).ToList(),
            });
        });

        // The path carries the invoice id ("HD1003"), not the numeric id.
        auth.MapPost("/orders/{invoiceId}/cancel", (string invoiceId, HttpContext ctx) =>
        {
            var order = Me(ctx).Orders.FirstOrDefault(o => o.InvoiceId == invoiceId);
            if (order is null) return Error(404, "Không tìm thấy đơn hàng.");
            if (order.Status is "completed" or "cancelled") return Error(422, "Đơn hàng này không thể huỷ.");
            order.Status = "cancelled";
            return Results.Ok(new { success = true, invoiceId, status = order.Status });
        });

        // ---- Account ----
        auth.MapPost("/change-password", async (HttpContext ctx) =>
        {
            var user = Me(ctx);
            var body = await BodyOf(ctx.Request);
            string? current = Str(body, "current_password"), next = Str(body, "new_password"), confirm = Str(body, "new_password_confirmation");
            if (string.IsNullOrEmpty(current) || string.IsNullOrEmpty(next) || string.IsNullOrEmpty(confirm))
                return Error(422, "Vui lòng nhập đầy đủ thông tin.");
            if (next != confirm) return Error(422, "Mật khẩu xác nhận không khớp.");
            if (current != user.Password) return Error(422, "Mật khẩu hiện tại không đúng.");
            user.Password = next;
            return Results.Ok(new { message = "Đổi mật khẩu thành công." });
        });

        app.MapFallback(() => Error(404, "Không tìm thấy."));
    }

    static IResult ProductList(IEnumerable<Product> products, HttpContext ctx, Store store, bool byKeyword)
    {
        var user = UserOf(ctx, store);
        string? keyword = ctx.Request.Query["keyword"];
        if (byKeyword && !string.IsNullOrEmpty(keyword))
            products = products.Where(p => p.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        var (items, page, last) = Paged(products.OrderBy(p => p.Id), ctx.Request, ProductPageSize);
        return Results.Ok(new
        {
            data = items.Select(p => new
            {
                p.Id, p.CategoryId, p.Name, p.Manufacturer, p.Image, p.Price, p.SalePrice, p.Invoice,
                Quantity = user?.Cart.FirstOrDefault(l => l.ProductId == p.Id)?.Quantity ?? 0,
                p.Description, p.Status,
            }).ToList(),
            meta = new { current_page = page, last_page = last },
        });
    }

    /// <summary>Page from ?page=N (default and minimum 1); last page is at least 1.</summary>
    static (List<T> Items, int Page, int LastPage) Paged<T>(IEnumerable<T> all, HttpRequest req, int size)
    {
        var list = all.ToList();
        var page = int.TryParse(req.Query["page"], out var p) && p > 0 ? p : 1;
        var last = Math.Max(1, (list.Count + size - 1) / size);
        return (page > last ? [] : list.Skip((page - 1) * size).Take(size).ToList(), page, last);
    }

    /// <summary>The user named by "Authorization: Bearer token", or null.</summary>
    static User? UserOf(HttpContext ctx, Store store)
    {
        var header = ctx.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? store.UserByToken(header[7..].Trim()) : null;
    }

    static IResult Error(int status, string message) => Results.Json(new { message }, statusCode: status);

    /// <summary>The JSON object body; an empty or malformed body reads as an empty object.</summary>
    static async Task<JsonObject> BodyOf(HttpRequest req)
    {
        try { return await JsonSerializer.DeserializeAsync<JsonObject>(req.Body) ?? new JsonObject(); }
        catch (Exception e) when (e is JsonException or InvalidOperationException) { return new JsonObject(); }
    }

    /// <summary>An int field, sent as a number or a numeric string.</summary>
    static int? Int(JsonObject body, string key) => body[key] switch
    {
        JsonValue v when v.TryGetValue(out int i) => i,
        JsonValue v when v.TryGetValue(out string? s) && int.TryParse(s, out var j) => j,
        _ => null,
    };

    static string? Str(JsonObject body, string key) =>
        body[key] is JsonValue v && v.TryGetValue(out string? s) ? s : null;
}
