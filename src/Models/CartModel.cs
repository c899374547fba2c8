using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using DalraVia.Constants;

namespace DalraVia.Models;

public partial class CartModel : ObservableObject
{
    /// <summary>The cart line's own id, which the cart update and remove requests send.</summary>
    public int Id { get; set; }
    public int ProductId { get; set; }
    public string ProductName { get; set; }
    public string Manufacturer { get; set; }
    public string ProductImage { get; set; }
    public decimal Price { get; set; }
    public string Invoice { get; set; }
    /// <summary>The product's stock status, 0 when out of stock.</summary>
    public int Status { get; set; }

    [ObservableProperty]
    private int quantity;

    public string FullImageUrl => $"{AppConfig.BaseUrl}/{ProductImage}";

    // CartPage builds these for each line it loads.
    public ICommand IncreaseCommand { get; set; }
    public ICommand DecreaseCommand { get; set; }
    public ICommand ShowDetailCommand { get; set; }
}

public class CartResponse
{
    public List<CartModel> Data { get; set; }
}

/// <summary>The WeakReferenceMessenger message that CartPage listens for while it is shown.</summary>
public class CartUpdatedMessage
{
}
