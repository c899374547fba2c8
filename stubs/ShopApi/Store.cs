// Stand-in for the shop's web API, written from what the app's pages send and read.
// The in-memory data: loaded from seed.json on every ShopServer.Build, changed by the requests.
using System.Text.Json;

namespace ShopApi;

public class Category
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public class Product
{
    public int Id { get; set; }
    public int CategoryId { get; set; }
    public string Name { get; set; } = "";
    public string Manufacturer { get; set; } = "";
    public string Image { get; set; } = "";
    public decimal Price { get; set; }
    public decimal? SalePrice { get; set; }
    public string Invoice { get; set; } = "FALSE";
    public int Status { get; set; }
    public string Description { get; set; } = "";

    /// <summary>The price a buyer pays: the sale price when on sale, else the price.</summary>
    public decimal EffectivePrice => SalePrice is > 0 ? SalePrice.Value : Price;
}

public class CartLine
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    public int Quantity { get; set; }
}

public class OrderLine
{
    public string ProductName { get; set; } = "";
    public string Image { get; set; } = "";
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal Total => Quantity * UnitPrice;
}

public class Order
{
    public int Id { get; set; }
    public string InvoiceId { get; set; } = "";
    public string Status { get; set; } = "on hold";
    public string Note { get; set; } = "";
    public DateTime CreatedAt { get; set; }
    /// <summary>What was ordered.</summary>
    public List<OrderLine> Items { get; set; } = [];
    /// <summary>What has been delivered (exported from the warehouse) so far.</summary>
    public List<OrderLine> Exported { get; set; } = [];
    public decimal TotalSales => Items.Sum(i => i.Total);
}

public class User
{
    public string Token { get; set; } = "";
    public string Password { get; set; } = "";
    public List<CartLine> Cart { get; set; } = [];
    public List<Order> Orders { get; set; } = [];
}

public class Store
{
    public List<Category> Categories { get; set; } = [];
    public List<Product> Products { get; set; } = [];
    public List<User> Users { get; set; } = [];

    private int _lastLineId, _lastOrderId;

    public static Store Load(string path)
    {
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web))
            ?? throw new InvalidDataException($"Empty seed file: {path}");
        // Ids only go up, so a removed line's or order's id is never handed out again.
        store._lastLineId = store.Users.SelectMany(u => u.Cart).Select(l => l.Id).DefaultIfEmpty(1000).Max();
        store._lastOrderId = store.Users.SelectMany(u => u.Orders).Select(o => o.Id).DefaultIfEmpty(0).Max();
        return store;
    }

    public User? UserByToken(string? token) =>
        string.IsNullOrEmpty(token) ? null : Users.FirstOrDefault(u => u.Token == token);

    /// <summary>Cart line ids are unique across all carts and start at 1001.</summary>
    public int NextCartLineId() => ++_lastLineId;

    public int NextOrderId() => ++_lastOrderId;
}
