/*
 * Holds one product for a list, with a quantity the user raises or lowers through the commands
 * that [RelayCommand] generates. After each change, the update callback given to the constructor
 * receives the product, which already holds its new quantity; ShowDetail hands the product to the
 * detail callback. A product built with the parameterless constructor has no callbacks, so its
 * commands only change the quantity. ProductResponse carries one page of products, and PageMeta
 * carries the current and last page numbers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DalraVia.Constants;

namespace DalraVia.Models;

public partial class ProductModel : ObservableObject
{
    private readonly Action<ProductModel> _updateCart;
    private readonly Action<ProductModel> _showDetail;

    public ProductModel()
    {
    }

    public ProductModel(Action<ProductModel> UpdateCart, Action<ProductModel> ShowDetail)
    {
        _updateCart = UpdateCart;
        _showDetail = ShowDetail;
    }

    public int Id { get; set; }
    public string Name { get; set; }
    public string Manufacturer { get; set; }
    public string Image { get; set; }
    public decimal Price { get; set; }
    public decimal? SalePrice { get; set; }
    /// <summary>"TRUE" when the product is sold with an invoice.</summary>
    public string Invoice { get; set; }
    public string Description { get; set; }
    /// <summary>0 when out of stock.</summary>
    public int Status { get; set; }

    [ObservableProperty]
    private int quantity;

    public string FullImageUrl => $"{AppConfig.BaseUrl}/{Image}";

    [RelayCommand]
    private void Increase()
    {
        Quantity++;
        _updateCart?.Invoke(this);
    }

    [RelayCommand]
    private void Decrease()
    {
        // The quantity never goes below 0, and an unchanged quantity sends nothing.
        if (Quantity > 0)
        {
            Quantity--;
            _updateCart?.Invoke(this);
        }
    }

    [RelayCommand]
    private void ShowDetail() => _showDetail?.Invoke(this);
}

public class ProductResponse
{
    public List<ProductModel> Data { get; set; }
    public PageMeta Meta { get; set; }
}

public class PageMeta
{
    public int current_page { get; set; }
    public int last_page { get; set; }
}
