/*
 * Checks the three password entries on a page, then posts them as JSON to the API's
 * change-password endpoint with a bearer token read from secure storage. Local checks run before
 * any network call, and a loading indicator is shown only while the request is in flight. The
 * server's message field is displayed on both success and failure, and on success the page is
 * popped off the navigation stack.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace DalraVia.Views
{
    public partial class ChangePasswordPage : ContentPage
    {
        /// <summary>
        /// A single client is reused for every click, so its default Authorization header is
        /// reassigned on each request.
        /// </summary>
        private readonly HttpClient _httpClient = new();

        public ChangePasswordPage()
        {
            InitializeComponent();
        }

        private async void OnChangePasswordClicked(object sender, EventArgs e)
        {
            // 1. Lấy và kiểm tra dữ liệu đầu vào
            var currentPass = CurrentPasswordEntry.Text;
            var newPass = NewPasswordEntry.Text;
            var confirmPass = ConfirmPasswordEntry.Text;

            // Whitespace-only input such as "   " counts as missing.
            if (string.IsNullOrWhiteSpace(currentPass) || string.IsNullOrWhiteSpace(newPass) || string.IsNullOrWhiteSpace(confirmPass))
            {
                await DisplayAlert("Lỗi", "Vui lòng nhập đầy đủ thông tin.", "OK");
                return;
            }

            // Comparison is ordinal and case-sensitive, so "abc" and "ABC" are rejected as a
            // mismatch.
            if (newPass != confirmPass)
            {
                await DisplayAlert("Lỗi", "Mật khẩu xác nhận không khớp.", "OK");
                return;
            }

            // 2. Hiển thị loading và bắt đầu gọi API
            loadingIndicator.IsVisible = true;
            loadingIndicator.IsRunning = true;

            try
            {
                var token = await SecureStorage.GetAsync("user_token");
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // The anonymous property names become the JSON keys exactly as written.
                var requestBody = new
                {
                    current_password = currentPass,
                    new_password = newPass,
                    new_password_confirmation = confirmPass
                };
                var content = new StringContent(JsonConvert.SerializeObject(requestBody), Encoding.UTF8, "application/json");

                var response = await _httpClient.PostAsync($"{DalraVia.Constants.AppConfig.ApiUrl}/change-password", content);
                var resultString = await response.Content.ReadAsStringAsync();

                // 3. Xử lý kết quả
                if (response.IsSuccessStatusCode)
                {
                    // Expects a JSON object with a message property. A body without one throws,
                    // and the catch block reports it.
                    dynamic result = JsonConvert.DeserializeObject(resultString);
                    await DisplayAlert("Thành công", result.message.ToString(), "OK");
                    await Navigation.PopAsync(); // Quay lại màn hình trước
                }
                else
                {
                    dynamic result = JsonConvert.DeserializeObject(resultString);
                    await DisplayAlert("Lỗi", result.message.ToString(), "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Lỗi", "Có lỗi xảy ra: " + ex.Message, "OK");
            }
            finally
            {
                // Runs on success, on error responses and after exceptions, so the indicator never
                // stays visible.
                loadingIndicator.IsVisible = false;
                loadingIndicator.IsRunning = false;
            }
        }
    }
}
