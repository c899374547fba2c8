namespace DalraVia.Views;

/// <summary>The product search screen: the products list with its keyword search.</summary>
public class SearchPage : ProductsPage
{
    public SearchPage()
    {
        Title = "Tìm kiếm";
    }
}
