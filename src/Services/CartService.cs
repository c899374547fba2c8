using DalraVia.Models;

namespace DalraVia.Services;

/// <summary>The cart shared across pages; CartPage keeps it in step with the server's cart.</summary>
public class CartService
{
    public static CartService Instance { get; } = new();

    public List<CartModel> CartItems { get; } = new();

    public void RemoveItem(int productId) => CartItems.RemoveAll(x => x.ProductId == productId);
}
