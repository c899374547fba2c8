/*
 * Shows one product's details, keeps its cart quantity in step with the server, and lists related
 * products that load page by page. The constructor fills the labels from the passed model, then
 * loads the first page of related products; scrolling near the end of that list asks for the next
 * page. Every quantity change, whether from the buttons or typed into the entry, passes through
 * the entry's text handler. That handler updates the model and restarts a 400 ms timer that posts
 * the final value to the cart endpoint. When the page disappears, the callback gets the last
 * quantity.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Windows.Input;
using DalraVia.Models;
using DalraVia.Constants;
using System.Collections.ObjectModel;

namespace DalraVia.Views;


public partial class ProductDetailPage : ContentPage
{
    private ProductModel _product;
    private int _quantity;
    private Action<int> _updateQuantityCallback;
    /// <summary>
    /// Set while a related-products request is running, so a second trigger cannot start an
    /// overlapping request.
    /// </summary>
    private bool _isLoadingMore;
    private IDispatcherTimer _quantityDebounceTimer;
    private HttpClient _httpClient = new();
    /// <summary>
    /// Next page of related products to request; it moves forward only after a page returns items.
    /// </summary>
    private int _currentPage = 1;
    /// <summary>
    /// Turns false once a page comes back empty, which stops all later related-product requests on
    /// this page instance.
    /// </summary>
    private bool _hasMoreData = true;

    private ObservableCollection<ProductModel> _similarProducts = new();
    public ProductDetailPage(ProductModel product, Action<int> updateQuantityCallback)
    {
        InitializeComponent();
        _product = product;
        _updateQuantityCallback = updateQuantityCallback;
        BindingContext = this;
        // Runs without being awaited, so the constructor returns before the related products
        // arrive.
        LoadProductDetails();
    }

    public class ProductDetailResponse
    {
        public bool status { get; set; }
        public string message { get; set; }
        public ProductModel data { get; set; }
    }

    private async void LoadProductDetails()
    {
        lblProductName.Text = _product.Name;
        lblBrand.Text = _product.Manufacturer;
        // A sale price above zero is shown as the price and the regular price moves to
        // lblOldPrice; with no sale price, lblOldPrice stays empty.
        lblPrice.Text = _product.SalePrice is > 0 ? $"{_product.SalePrice:N0} đ" : $"{_product.Price:N0} đ";
        lblOldPrice.Text = _product.SalePrice is > 0 ? $"{_product.Price:N0} đ" : "";
        QuantityEntry.Text = _product.Quantity.ToString();
        // Showing the opening quantity is not a change, so it schedules no cart update.
        _quantityDebounceTimer?.Stop();
        _quantity = _product.Quantity;
        FeaturedImage.Source = _product.FullImageUrl;
        layoutInvoice.IsVisible = _product.Invoice == "TRUE";
        lblStock.Text = _product.Status == 0 ? "Tạm hết hàng" : "Còn hàng";
        if (_product.Status == 0)
        {
            lblStock.TextColor = Colors.Red;
        }
        // Out-of-stock items (Status 0) hide both add-to-cart controls.
        GridAddCart.IsVisible = FrameAddCart.IsVisible = _product.Status != 0;

        cvSimilarProducts.ItemsSource = _similarProducts;
        await LoadRelatedProducts();
    }

    /// <summary>
    /// A new Command is built each time this property is read; tapping a product pushes a new
    /// detail page whose callback writes the returned quantity back into that product.
    /// </summary>
    public ICommand ProductTappedCommand => new Command<ProductModel>(async (product) =>
    {
        if (product == null) return;
        await Navigation.PushAsync(new ProductDetailPage(product, (newQuantity) =>
        {
            product.Quantity = newQuantity;
        }));
    });

    private async Task LoadRelatedProducts(int page = 1)
    {
        if (_isLoadingMore || !_hasMoreData) return;
        _isLoadingMore = true;
        aiSimilarLoading.IsVisible = true;
        aiSimilarLoading.IsRunning = true;
        try
        {
            // A failed request is swallowed and leaves _hasMoreData true, so the next threshold
            // event retries the same page.
            var response = await _httpClient.GetFromJsonAsync<ProductResponse>(
                $"{AppConfig.ApiUrl}/products/{_product.Id}/related?page={page}");
            
            if (response?.Data != null && response.Data.Count > 0)
            {
                foreach (var item in response.Data)
                    _similarProducts.Add(item);
                // Example: page 1 returns items, so _currentPage becomes 2 and the next threshold
                // asks for page 2; if page 2 is empty, loading stops for good.
                _currentPage++;
            }
            else
            {
                _hasMoreData = false;
            }
        }
        catch (Exception) { }
        finally
        {
            aiSimilarLoading.IsVisible = false;
            aiSimilarLoading.IsRunning = false;
            _isLoadingMore = false;
        }
    }

    private async void cvSimilarProducts_RemainingItemsThresholdReached(object? sender, EventArgs e)
    {
        await LoadRelatedProducts(_currentPage);
    }

    private async void OnBackClicked(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void OnAddToCartClicked(object? sender, EventArgs e)
    {
        // Setting the entry text raises QuantityEntry_TextChanged, which schedules the cart
        // update, so this handler only adds one and confirms.
        _quantity++;
        QuantityEntry.Text = _quantity.ToString();
        await DisplayAlert("Thông báo", "Sản phẩm đã được thêm vào giỏ hàng", "OK");
    }

    private void OnDecreaseQuantityClicked(object? sender, EventArgs e)
    {
        // The buttons never take the quantity below zero.
        if (_quantity > 0)
        {
            _quantity--;
            QuantityEntry.Text = _quantity.ToString();
        }
    }

    private void OnIncreaseQuantityClicked(object? sender, EventArgs e)
    {
        _quantity++;
        QuantityEntry.Text = _quantity.ToString();
    }
        /// <summary>
        /// Posts the current _quantity, read when the request is built, with a bearer token from
        /// secure storage; without a stored token it only shows the login message.
        /// </summary>
        private async void UpdateCart()
        {
            try
            {
                var token = await SecureStorage.GetAsync("user_token");
                if (string.IsNullOrEmpty(token))
                {
                    await DisplayAlert("Lỗi", "Bạn cần đăng nhập", "OK");
                    return;
                }

                var data = new
                {
                    product_id = _product.Id,
                    quantity = _quantity
                };

                var url = AppConfig.ApiUrl + "/cart/update";
                var request = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = JsonContent.Create(data), 
                };
            
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var response = await _httpClient.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    // Đọc kết quả trả về
                    await response.Content.ReadFromJsonAsync<object>();
                }
                else
                {
                    await DisplayAlert("Lỗi", "Không thể cập nhật giỏ hàng", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Lỗi", "Lỗi kết nối: " + ex.Message, "OK");
            }
        }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Sends the final quantity back to whoever opened this page.
        _updateQuantityCallback?.Invoke(_quantity); // Trả số lượng mới về giao diện chính
    }

    private void QuantityEntry_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Text that does not parse as an int is ignored and schedules no update; any value
        // int.TryParse accepts, including a negative one, is taken as it is.
        if (int.TryParse(e.NewTextValue, out int newQuantity))
        {
            _quantity = newQuantity;
            _product.Quantity = _quantity;

            // Hủy timer cũ nếu có
            _quantityDebounceTimer?.Stop();

            // Tạo timer mới với delay 400ms
            _quantityDebounceTimer = Dispatcher.CreateTimer();
            _quantityDebounceTimer.Interval = TimeSpan.FromMilliseconds(400);
            // Typing "1" then "12" within 400 ms stops the first timer, so only one request is
            // sent, with quantity 12.
            _quantityDebounceTimer.Tick += async (s, args) =>
            {
                _quantityDebounceTimer.Stop();
                UpdateCart();
            };
            _quantityDebounceTimer.Start();
        }
    }

    private async void cvSimilarProducts_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.Count == 0)
            return;

        var selectedProduct = e.CurrentSelection.FirstOrDefault() as ProductModel;
        // Clearing the selection raises this event again with an empty selection, which the count
        // check above returns on; it also lets the same item be tapped again.
        cvSimilarProducts.SelectedItem = null;

        if (selectedProduct != null)
        {
            await Navigation.PushAsync(new ProductDetailPage(selectedProduct, (newQuantity) =>
            {
                selectedProduct.Quantity = newQuantity;
            }));
        }
    }
}
