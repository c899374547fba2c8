/*
 * A product list page fetches paged product data from the API, optionally filtered by category and
 * search keyword, and appends each page to a collection bound to the view. Scrolling near the end
 * advances the page, while any search change clears the list and starts over from page 1. A
 * version counter lets a load whose list was replaced drop its result. Quantity changes on items
 * are debounced per product and posted to the cart endpoint with the stored bearer token.
 */
using System.Collections.ObjectModel;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Http;
using Microsoft.Maui.Dispatching;
using DalraVia.Constants;
using DalraVia.Models;
using Microsoft.Maui.Storage;

namespace DalraVia.Views;

public partial class ProductsPage : ContentPage
{
    /// <summary>
    /// Zero means no category, which selects the general products URL.
    /// </summary>
    int _categoryId = 0;
    private readonly HttpClient _httpClient = new HttpClient();
    /// <summary>
    /// The list is cleared and refilled in place, so the view keeps the same bound collection
    /// across searches.
    /// </summary>
    private readonly ObservableCollection<ProductModel> _allProducts = [];
    private int _currentPage = 1;
    private int _lastPage = 1;
    private bool _isLoading = false;
    /// <summary>
    /// Bumped on every reset; each load captures it and applies results only if it is still
    /// current.
    /// </summary>
    private int _listVersion = 0;
    private bool _canLoadMore = true;
    private string _searchKeyword = "";
    private IDispatcherTimer? _debounceTimer;
    /// <summary>
    /// Holds at most one pending cart timer per product id, so a new change to a product restarts
    /// that product's wait without touching others.
    /// </summary>
    private readonly Dictionary<int, IDispatcherTimer> _cartDebounceTimers = new();

    public ProductsPage()
    {
        InitializeComponent();
        Title = "Sản phẩm";
        LoadProducts();
        cvProducts.ItemsSource = _allProducts;
    }

    public ProductsPage(int categoryId, string categoryName)
    {
        InitializeComponent();
        Title = categoryName;
        _categoryId = categoryId;
        LoadProducts();
        cvProducts.ItemsSource = _allProducts;
    }

    private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
    {
        _debounceTimer?.Stop();
        // A fresh timer per keystroke, with the previous one stopped, means only a 300 ms pause in
        // typing triggers a search.
        _debounceTimer = Dispatcher.CreateTimer();
        _debounceTimer.Interval = TimeSpan.FromMilliseconds(300);
        _debounceTimer.Tick += async (s, args) =>
        {
            // Stopping inside the tick makes the search run once per pause instead of every
            // interval.
            _debounceTimer.Stop();
            _searchKeyword = searchBar.Text.Trim();
            ResetAndLoad();
        };

        _debounceTimer.Start();
    }

    private void OnSearchButtonPressed(object sender, EventArgs e)
    {
        _searchKeyword = searchBar.Text;
        ResetAndLoad();
    }

    private void ResetAndLoad()
    {
        _currentPage = 1;
        // Until the first page's meta arrives, the last page is unknown, so the guard in
        // LoadProducts must not block page 1.
        _lastPage = int.MaxValue;
        _canLoadMore = true;
        // A load still in flight belongs to the old list: its answer is dropped and it does not
        // hold up this one.
        _listVersion++;
        _isLoading = false;
        _allProducts.Clear();
        LoadProducts();
    }

    private async void LoadProducts()
    {
        // Guards against overlapping loads and paging past the end reported by the server.
        if (_isLoading || _currentPage > _lastPage || !_canLoadMore) return;
        _isLoading = true;
        var version = _listVersion;
        loadingIndicator.IsVisible = true;
        loadingIndicator.IsRunning = true;
        try
        {
            var token = await SecureStorage.GetAsync("user_token");
            if (string.IsNullOrEmpty(token))
            {
                await DisplayAlert("Lỗi", "Chưa đăng nhập", "OK");
                return;
            }
            // The token is read again on every load and placed on the client's default headers.
            _httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", token);
            var url = $"{AppConfig.ApiUrl}/products?page={_currentPage}";
            if (_categoryId != 0)
            {
                // For example, category 5, page 2 and keyword "rau xanh" give
                // .../categories/5/products?page=2&keyword=rau%20xanh.
                url = $"{AppConfig.ApiUrl}/categories/{_categoryId}/products?page={_currentPage}";
            }
            if (!string.IsNullOrWhiteSpace(_searchKeyword))
            {
                url += $"&keyword={Uri.EscapeDataString(_searchKeyword)}";
            }
            var response = await _httpClient.GetFromJsonAsync<ProductResponse>(url);
            // A response for a replaced list is dropped whole, including its page meta.
            if (response?.Data != null && version == _listVersion)
            {
                foreach (var product in response.Data)
                {
                    // Each item gets this page's cart and navigation handlers, so its own commands
                    // call back into the page.
                    var newProduct = new ProductModel(
                        UpdateCart: UpdateCart,
                        ShowDetail: NavigateToDetail)
                    {
                        Id = product.Id,
                        Name = product.Name,
                        Manufacturer = product.Manufacturer,
                        Image = product.Image,
                        Price = product.Price,
                        SalePrice = product.SalePrice,
                        Invoice = product.Invoice,
                        Quantity = product.Quantity,
                        Description = product.Description,
                        Status = product.Status
                    };
                    _allProducts.Add(newProduct);
                }
                // The server's meta overrides the local counters; with current_page 3 and
                // last_page 3, paging stops.
                _currentPage = response.Meta.current_page;
                _lastPage = response.Meta.last_page;
                if (_currentPage >= _lastPage)
                {
                    _canLoadMore = false;
                }
                // An empty page also ends paging, even if the meta still reports more pages.
                if (response.Data.Count == 0)
                {
                    _canLoadMore = false;
                }
            }
        }
        catch (Exception ex)
        {
            // A page that failed is asked for again on the next scroll.
            if (version == _listVersion && _currentPage > 1) _currentPage--;
            await DisplayAlert("Lỗi", "Không thể tải sản phẩm: " + ex.Message, "OK");
        }
        finally
        {
            // The flag and the indicator are cleared even after an error, so a later scroll or
            // search can still load. A load whose list was replaced leaves them to the new load.
            if (version == _listVersion)
            {
                _isLoading = false;
                this.loadingIndicator.IsVisible = false;
                this.loadingIndicator.IsRunning = false;
            }
        }
    }
    private async void cvProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.Count == 0) return;

        var selectedProduct = e.CurrentSelection.FirstOrDefault() as ProductModel;
        if (selectedProduct != null)
        {
            // The callback writes the quantity chosen on the detail page back onto the listed
            // item.
            await Navigation.PushAsync(new ProductDetailPage(selectedProduct, newQuantity =>
            {
                selectedProduct.Quantity = newQuantity;
            }));
        }
    }

    private async void NavigateToDetail(ProductModel product)
    {
        // Reached through the item's ShowDetail handler rather than selection, with the same
        // quantity write-back.
        await Navigation.PushAsync(new ProductDetailPage(product, newQuantity =>
        {
            product.Quantity = newQuantity;
        }));
    }

    private void cvProducts_RemainingItemsThresholdReached(object sender, EventArgs e)
    {
        // The page number is advanced before loading; a failed load steps it back in the catch.
        if (_currentPage < _lastPage && _canLoadMore && !_isLoading)
        {
            _currentPage++;
            LoadProducts();
        }
    }

    private void UpdateCart(ProductModel product)
    {
        if (_cartDebounceTimers.ContainsKey(product.Id))
        {
            _cartDebounceTimers[product.Id].Stop();
        }

        // The quantity is read when the timer fires, so only the latest value after 400 ms without
        // changes is sent.
        var timer = Dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromMilliseconds(400);
        timer.Tick += async (s, e) =>
        {
            timer.Stop();
            // Removed before the request so a change made during the request starts a new timer.
            _cartDebounceTimers.Remove(product.Id);
            try
            {
                var token = await SecureStorage.GetAsync("user_token");
                if (string.IsNullOrEmpty(token))
                {
                    await DisplayAlert("Lỗi", "Bạn cần đăng nhập", "OK");
                    return;
                }

                var cartRequest = new
                {
                    product_id = product.Id,
                    quantity = product.Quantity
                };
                var request = new HttpRequestMessage(HttpMethod.Post, AppConfig.ApiUrl + "/cart/update")
                {
                    Content = JsonContent.Create(cartRequest)
                };
                // Set on the message itself, so this request does not depend on the client's
                // default headers.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var response = await _httpClient.SendAsync(request);
                // A non-success status only raises an alert; the local quantity is left as it is.
                if (!response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Lỗi", $"Không thể cập nhật giỏ hàng", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Lỗi", $"Lỗi kết nối: {ex.Message}", "OK");
            }
        };
        _cartDebounceTimers[product.Id] = timer;
        timer.Start();
    }
}
