using System.Collections.ObjectModel;
using System.Net.Http.Json;
using DalraVia.Constants;

namespace DalraVia.Views;

public partial class OrdersPage : ContentPage
{
    private HttpClient _httpClient = new HttpClient();
    private ObservableCollection<Order> _orders = new ObservableCollection<Order>();
    private bool _isLoadingMore = false;
    private string _currentStatus = "";
    private int _currentPage = 1;
    private int _lastPage = 1;
    private int _listVersion = 0;

    public OrdersPage()
    {
        InitializeComponent();
        ResetTabBorders();
        allTabBorder.BackgroundColor = Colors.LightGray;
        ordersCollectionView.ItemsSource = _orders; // Bind collection to UI
        LoadOrders("");
    }

    private void OnTabClicked(object sender, EventArgs e)
    {
        var typeStatus = (sender as Button)?.CommandParameter?.ToString();
        // Gọi API để lấy dữ liệu tương ứng với trạng thái đơn hàng
        ResetTabBorders();
        if (typeStatus == "all")
        {
            allTabBorder.BackgroundColor = Colors.LightGray;
        }
        else if (typeStatus == "completed")
        {
            completedTabBorder.BackgroundColor = Colors.LightGray;
        }
        else if (typeStatus == "on delivery")
        {
            inProgressTabBorder.BackgroundColor = Colors.LightGray;
        }
        else if (typeStatus == "cancelled")
        {
            cancelledTabBorder.BackgroundColor = Colors.LightGray;
        }
        else if (typeStatus == "processing")
        {
            processingTabBorder.BackgroundColor = Colors.LightGray;
        }
        else if (typeStatus == "on hold")
        {
            onHoldTabBorder.BackgroundColor = Colors.LightGray;
        }

        // A new tab starts again from page 1, so its results replace the old list and are not
        // appended.
        _currentStatus = typeStatus;
        _currentPage = 1; // Reset về trang 1
        LoadOrders(_currentStatus, 1);
    }

    private void ResetTabBorders()
    {
        allTabBorder.BackgroundColor = Colors.Transparent;
        onHoldTabBorder.BackgroundColor = Colors.Transparent;
        processingTabBorder.BackgroundColor = Colors.Transparent;
        inProgressTabBorder.BackgroundColor = Colors.Transparent;
        completedTabBorder.BackgroundColor = Colors.Transparent;
        cancelledTabBorder.BackgroundColor = Colors.Transparent;
    }

    /// <summary>
    /// Callers never await this, so a click can start a load while another is still running. Page 1
    /// replaces the list, and any later page is appended to it; a load whose list was replaced
    /// meanwhile drops its answer.
    /// </summary>
    private async void LoadOrders(string status, int page = 1)
    {
        if (page == 1) _listVersion++;
        var version = _listVersion;
        loadingIndicator.IsVisible = true;
        loadingIndicator.IsRunning = true;

        try
        {
            // 🔹 Lấy Bearer Token từ SecureStorage
            var token = await SecureStorage.GetAsync("user_token");

            if (!string.IsNullOrEmpty(token))
            {
                // The header is set on the shared client, so the cancel request later reuses the
                // last token loaded here.
                _httpClient.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }
            else
            {
                await DisplayAlert("Lỗi", "Chưa đăng nhập", "OK");
                return;
            }
            if (page == 1)
            {
                _orders.Clear(); // Chỉ xóa danh sách khi tải trang đầu tiên
            }
            // Kiểm tra URL API
            var url = $"{AppConfig.ApiUrl}/orders?page={page}";
            // Chỉ thêm tham số status khi nó có giá trị
            if (!string.IsNullOrEmpty(status) && status != "all")
            {
                url += $"&status={status}";
            }
            // Gọi API
            var response = await _httpClient.GetFromJsonAsync<OrderResponse>(url);

            if (response?.Data != null && version == _listVersion)
            {
                foreach (var order in response.Data)
                {
                    _orders.Add(order); // Thêm từng đơn hàng vào danh sách
                }
                // Cập nhật số trang
                _currentPage = response.CurrentPage;
                _lastPage = response.LastPage;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Lỗi", "Không thể tải danh sách đơn hàng: " + ex.Message, "OK");
        }
        finally
        {
            loadingIndicator.IsVisible = false;
            loadingIndicator.IsRunning = false;
            // This clears the guard set in OnLoadMoreItems. Because it sits in the finally, a failed
            // request or a missing token still allows the next scroll to retry.
            _isLoadingMore = false;
        }
    }

    private async void OnLoadMoreItems(object sender, EventArgs e)
    {
        if (_isLoadingMore) return;

        // _lastPage starts at 1, so nothing more loads until the server reports its page count. At
        // the last page, scrolling stops requesting.
        if (_currentPage < _lastPage)
        {
            // The flag is set before the load starts and stays set until LoadOrders finishes, so
            // repeated threshold events during one fetch trigger only one request.
            _isLoadingMore = true;
            int nextPage = _currentPage + 1;

            LoadOrders(_currentStatus, nextPage);
        }
    }

    private async void OnCancelOrderClicked(object sender, EventArgs e)
    {
        var button = (Button)sender;
        var order = (Order)button.BindingContext;
        try
        {
            var response = await _httpClient.PostAsJsonAsync($"{AppConfig.ApiUrl}/orders/{order.InvoiceId}/cancel", new { });
            if (!response.IsSuccessStatusCode)
            {
                await DisplayAlert("Lỗi", "Không thể huỷ đơn hàng", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Lỗi", "Không thể huỷ đơn hàng: " + ex.Message, "OK");
        }
        // With the default page of 1, the list is cleared and reloaded under the current tab.
        LoadOrders(_currentStatus);
    }

    private void ordersCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection becomes empty when it is cleared, and that must not navigate.
        if (e.CurrentSelection.Count == 0)
            return;
        // Lấy đơn hàng được chọn
        var selectedOrder = e.CurrentSelection.FirstOrDefault() as Order;
        ordersCollectionView.SelectedItem = null;
        if (selectedOrder != null)
        {
            // Xử lý sự kiện khi chọn đơn hàng, ví dụ: mở trang chi tiết đơn hàng
            Navigation.PushAsync(new OrderDetailPage(selectedOrder.id));
        }
    }

}
