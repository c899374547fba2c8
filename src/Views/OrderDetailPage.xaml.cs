/*
 * Fetches one order from the API and shows it on the page. The constructor stores the order id and
 * starts an async load. The load attaches the stored token to the page's HttpClient and requests
 * the order as JSON. It then fills the labels and two lists, with failures shown as alerts.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using DalraVia.Constants;

namespace DalraVia.Views
{
    public partial class OrderDetailPage : ContentPage
    {
        private int _orderId;
        private HttpClient _httpClient = new HttpClient();
        private bool _isLoading;

        public OrderDetailPage(int orderId)
        {
            InitializeComponent();
            _orderId = orderId;
           
            // The load is not awaited, so the constructor returns before any data arrives.
            LoadOrderDetails();
        }
        private async void LoadOrderDetails()
        {
            // Skips a call made while a load is already running; the finally block clears the
            // flag.
            if (_isLoading) return;

            _isLoading = true;
            loadingIndicator.IsVisible = true;
            loadingIndicator.IsRunning = true;

            try
            {
                var token = await SecureStorage.GetAsync("user_token");
                if (!string.IsNullOrEmpty(token))
                {
                    _httpClient.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", token);
                }
                else
                {
                    await DisplayAlert("Lỗi", "Chưa đăng nhập", "OK");
                    // Returning here still runs the finally block, so the indicator is hidden.
                    return;
                }

                var response = await _httpClient.GetFromJsonAsync<OrderDetailsResponse>(
                    $"{AppConfig.ApiUrl}/orders/{_orderId}");

                if (response?.OrderInfo != null)
                {
                    InvoiceIdLabel.Text = response.OrderInfo.invoice_id.ToString();
                    StatusLabel.Text = response.OrderInfo.status;
                    // N0 adds group separators and drops decimals, so 1500000 shows as "1,500,000
                    // đ" in an English culture.
                    TotalSalesLabel.Text = $"{response.OrderInfo.total_sales:N0} đ";
                    CreatedAtLabel.Text = response.OrderInfo.created_at.ToString("dd/MM/yyyy HH:mm");
                    NoteLabel.Text = response.OrderNote;

                    // The first list gets the ordered products, and the second gets the export
                    // details.
                    placedOrdersCollectionView.ItemsSource = response.OrderProduct;
                    deliveredOrdersCollectionView.ItemsSource = response.ExportDetails;
                }
                else
                {
                    await DisplayAlert("Lỗi", "Không tìm thấy thông tin đơn hàng", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Lỗi", $"Có lỗi xảy ra: {ex.Message}", "OK");
            }
            finally
            {
                loadingIndicator.IsVisible = false;
                loadingIndicator.IsRunning = false;
                _isLoading = false;
            }
        }
    }
}
