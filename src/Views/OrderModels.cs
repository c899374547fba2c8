/*
 * Shapes of the order replies. OrderResponse holds a page of order summaries with the current and
 * last page numbers. OrderDetailsResponse holds one order's header info, its note, the items
 * ordered and the items delivered. Order uses PascalCase names, while OrderInfo uses snake_case
 * ones. Only OrderProduct prefixes its Image with AppConfig.BaseUrl and a slash.
 */
using DalraVia.Constants;

namespace DalraVia.Views;

public class Order
{
    public int id { get; set; }
    public string InvoiceId { get; set; }
    public string Status { get; set; }
    public decimal TotalSales { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class OrderResponse
{
    public List<Order> Data { get; set; }
    public int CurrentPage { get; set; }
    public int LastPage { get; set; }
}

public class OrderDetailsResponse
{
    public OrderInfo OrderInfo { get; set; }
    public string OrderNote { get; set; }
    /// <summary>The items ordered.</summary>
    public List<OrderProduct> OrderProduct { get; set; }
    /// <summary>The items delivered; their Image is a whole address.</summary>
    public List<ExportDetails> ExportDetails { get; set; }
}

public class OrderInfo
{
    public string invoice_id { get; set; }
    public string status { get; set; }
    public decimal total_sales { get; set; }
    public DateTime created_at { get; set; }
}

public class OrderProduct
{
    public string ProductName { get; set; }
    public string Image { get; set; }
    public int Quantity { get; set; }
    public decimal Total { get; set; }
    public string FullImageUrl => $"{AppConfig.BaseUrl}/{Image}";
}

public class ExportDetails
{
    public string ProductName { get; set; }
    public string Image { get; set; }
    public int Quantity { get; set; }
    public decimal Total { get; set; }
}
