/*
 * A product category's Id and Name, and a response that carries a list of them.
 */
namespace DalraVia.Models;

public class ProductCategoryModel
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class CategoryResponse
{
    public List<ProductCategoryModel> Categories { get; set; }
}
