/*
 * Shows the signed-in user's cart, loaded from the API and copied both into a local list bound to
 * cvCart and into CartService.Instance.CartItems, and keeps those two lists matching on load,
 * remove and checkout. Each cart line gets commands that change its quantity locally and then call
 * UpdateCart, which holds back the server call until 400 ms after the last change for that
 * product. Remove and checkout post to the API and, on success, shrink or clear both lists and
 * recompute the total. The page's single HttpClient keeps the bearer header that LoadCart or
 * checkout last set, and update and remove reuse it.
 */
using System.Net.Http.Json;
using DalraVia.Models;
using DalraVia.Services;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Dispatching;
using DalraVia.Constants;

namespace DalraVia.Views
{
    public partial class CartPage : ContentPage
    {
        /// <summary>
        /// One client for the page, so the Authorization header set in LoadCart or
        /// OnCheckoutClicked stays on it for the later update and remove posts.
        /// </summary>
        HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Bound to cvCart, and the source the total is summed from.
        /// </summary>
        List<CartModel> _cartItems = new();

        /// <summary>
        /// Pending update timers keyed by ProductId, so each product has at most one waiting
        /// update.
        /// </summary>
        private readonly Dictionary<int, IDispatcherTimer> _cartDebounceTimers = new();

        public CartPage()
        {
            InitializeComponent();
            // Not awaited, and OnAppearing calls LoadCart too, so the cart can be fetched twice
            // when the page first shows.
            LoadCart();
        }

        // Load giỏ hàng  
        private async void LoadCart()
        {
            loadingIndicator.IsVisible = true;
            loadingIndicator.IsRunning = true;
            try
            {
                var token = await SecureStorage.GetAsync("user_token");
                // A missing token ends the load with an alert; the return still passes through
                // finally, which hides the spinner.
                if (!string.IsNullOrEmpty(token))
                {
                    // Nếu có token thì set vào header  
                    _httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                }
                else
                {
                    await DisplayAlert("Lỗi", "Chưa đăng nhập", "OK");
                    return;
                }

                var response = await _httpClient.GetFromJsonAsync<CartResponse>($"{AppConfig.ApiUrl}/cart");
                if (response?.Data != null && response.Data.Count() > 0)
                {
                    // Both lists are cleared before refilling, so reloading adds no duplicate
                    // lines.
                    _cartItems.Clear();
                    CartService.Instance.CartItems.Clear();
                    foreach (var item in response.Data)
                    {
                        // Each lambda captures its own item, so a tap changes only that row's
                        // quantity before the debounced update.
                        item.IncreaseCommand = new Command(() => { item.Quantity++; UpdateCart(item); });
                        // The guard keeps the quantity at 1 or more; pressing minus at 1 does
                        // nothing and sends nothing.
                        item.DecreaseCommand = new Command(() => { if (item.Quantity > 1) { item.Quantity--; UpdateCart(item); } });
                        item.ShowDetailCommand = new Command(() => NavigateToDetail(item));
                        _cartItems.Add(item);
                        CartService.Instance.CartItems.Add(item);
                    }
                    // List<T> raises no change events, so the source is set to null and back to
                    // make the CollectionView read the list again.
                    cvCart.ItemsSource = null;
                    cvCart.ItemsSource = _cartItems;
                    UpdateTotalPrice();
                    labelMessage.IsVisible = false;
                }
                else
                {
                    // Lines shown before the server's cart emptied go too.
                    _cartItems.Clear();
                    CartService.Instance.CartItems.Clear();
                    cvCart.ItemsSource = null;
                    UpdateTotalPrice();
                    labelMessage.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Lỗi", "Không thể tải giỏ hàng: " + ex.Message, "OK");
            }
            finally
            {
                loadingIndicator.IsVisible = false;
                loadingIndicator.IsRunning = false;
            }
        }

        // Hàm cập nhật giỏ hàng  
        private void UpdateCart(CartModel cartItem)
        {
            // A change that arrives while an update is pending cancels the earlier timer, so only
            // the newest quantity gets sent.
            if (_cartDebounceTimers.ContainsKey(cartItem.ProductId))
            {
                _cartDebounceTimers[cartItem.ProductId].Stop();
            }

            var timer = Dispatcher.CreateTimer();
            // Example: three taps on plus within 400 ms take the quantity from 2 to 5, and one
            // post with quantity 5 goes out 400 ms after the last tap.
            timer.Interval = TimeSpan.FromMilliseconds(400);

            timer.Tick += async (s, e) =>
            {
                // Dispatcher timers repeat, so the handler stops its own timer and drops its
                // entry, making each timer fire once.
                timer.Stop();
                _cartDebounceTimers.Remove(cartItem.ProductId);

                try
                {
                    var token = await SecureStorage.GetAsync("user_token");
                    if (string.IsNullOrEmpty(token))
                    {
                        await DisplayAlert("Lỗi", "Bạn cần đăng nhập", "OK");
                        return;
                    }

                    // Gửi PostAsJsonAsync  
                    var response = await _httpClient.PostAsJsonAsync(
                        $"{AppConfig.ApiUrl}/cart/update",
                        new { id = cartItem.Id, quantity = cartItem.Quantity });
                    // The post sends the cart line Id, not the ProductId used as the timer key.
                    if (!response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Lỗi", "Không thể cập nhật giỏ hàng", "OK");
                    }

                    UpdateTotalPrice();
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Lỗi", "Không thể cập nhật giỏ hàng: " + ex.Message, "OK");
                }
            };

            _cartDebounceTimers[cartItem.ProductId] = timer;
            timer.Start();
        }

        private async void NavigateToDetail(CartModel cartItem)
        {
            // Copies the cart line into a ProductModel for the detail page and passes this page's
            // two handlers to its constructor.
            var selectedProduct = new ProductModel(x => UpdateCartFromProductDetail(x), x => GoToProductDetail(x))
            {
                Id = cartItem.ProductId,
                Name = cartItem.ProductName,
                Manufacturer = cartItem.Manufacturer,
                Image = cartItem.ProductImage,
                Price = cartItem.Price,
                Invoice = cartItem.Invoice,
                Status = cartItem.Status,
                Quantity = cartItem.Quantity
            };

            // When the detail page reports a new quantity, it is written onto this same cart line
            // and goes through the usual debounced update.
            await Navigation.PushAsync(new ProductDetailPage(selectedProduct, newQty =>
            {
                // Cập nhật CartModel gốc và gọi API update
                cartItem.Quantity = newQty;
                UpdateCart(cartItem); // Gửi API update lên server
            }));
        }

        private void GoToProductDetail(ProductModel product)
        {
            Navigation.PushAsync(new ProductDetailPage(product, newQuantity =>
            {
                // The cart line is found by product id; a product that isn't in the cart makes the
                // callback do nothing.
                var cart = _cartItems.FirstOrDefault(x => x.ProductId == product.Id);
                if (cart != null)
                {
                    cart.Quantity = newQuantity;
                    UpdateCart(cart); // Gửi API update lên server
                }
            }));
        }

        private void UpdateCartFromProductDetail(ProductModel product)
        {
            // Copies the product's quantity onto the matching cart line and queues an update; does
            // nothing when no line matches.
            var cartItem = _cartItems.FirstOrDefault(c => c.ProductId == product.Id);
            if (cartItem != null)
            {
                cartItem.Quantity = product.Quantity;
                UpdateCart(cartItem);
            }
        }

        // Xoá sản phẩm khỏi giỏ hàng  
        private async void OnRemoveClicked(object sender, EventArgs e)
        {
            loadingIndicator.IsVisible = true;
            loadingIndicator.IsRunning = true;
            var button = (Button)sender;
            // The button's BindingContext is the CartModel of the row it sits in.
            var cartItem = (CartModel)button.BindingContext;

            try
            {
                var response = await _httpClient.PostAsJsonAsync(
                    $"{AppConfig.ApiUrl}/cart/remove",
                    new { id = cartItem.Id });

                if (response.IsSuccessStatusCode)
                {
                    // The local list loses the line by reference, while the service removes it by
                    // ProductId.
                    _cartItems.Remove(cartItem);

                    CartService.Instance.RemoveItem(cartItem.ProductId);
                    cvCart.ItemsSource = null;
                    cvCart.ItemsSource = _cartItems;
                    UpdateTotalPrice();

                    if (_cartItems.Count == 0)
                    {
                        labelMessage.Text = "Giỏ hàng trống, tiếp tục mua hàng.";
                        labelMessage.IsVisible = true;
                    }
                }
                else
                {
                    await DisplayAlert("Lỗi", "Không thể xoá sản phẩm", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Lỗi", "Không thể xoá sản phẩm: " + ex.Message, "OK");
            }
            // The catch does not rethrow, so the spinner is hidden on success, failure and
            // exception alike.
            loadingIndicator.IsVisible = false;
            loadingIndicator.IsRunning = false;
        }

        // Cập nhật tổng tiền  
        private void UpdateTotalPrice()
        {
            // N0 groups thousands and drops decimals: 150000 × 2 plus 50000 × 1 displays as
            // 350,000 đ, with the separator set by the current culture.
            lblTotalPrice.Text = $"{_cartItems.Sum(x => x.Price * x.Quantity):N0} đ";
        }

        // Đặt hàng  
        private async void OnCheckoutClicked(object sender, EventArgs e)
        {
            loadingIndicator.IsVisible = true;
            loadingIndicator.IsRunning = true;

            // The request body holds only the note, which is null if the entry is empty; no cart
            // lines are sent.
            var orderData = new
            {
                note = txtNote.Text
            };

            try
            {
                var token = await SecureStorage.GetAsync("user_token");
                if (!string.IsNullOrEmpty(token))
                {
                    // Nếu có token thì set vào header  
                    _httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                }
                else
                {
                    await DisplayAlert("Lỗi", "Chưa đăng nhập", "OK");
                    return;
                }

                var response = await _httpClient.PostAsJsonAsync(
                    $"{AppConfig.ApiUrl}/order/submit", orderData);

                if (response.IsSuccessStatusCode)
                {
                    // The response body is read into OrderSubmitResponse, but the result is not
                    // used.
                    await response.Content.ReadFromJsonAsync<OrderSubmitResponse>();
                    await DisplayAlert("Thông báo", "Đặt hàng thành công!", "OK");
                    cvCart.ItemsSource = null;
                    _cartItems.Clear();
                    UpdateTotalPrice();
                    CartService.Instance.CartItems.Clear();
                    labelMessage.Text = "Xin cảm ơn quý khách. Đơn hàng đặt thành công.";
                    labelMessage.IsVisible = true;
                }
                else
                {
                    await DisplayAlert("Lỗi", "Đặt hàng thất bại. Vui lòng thử lại!", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Lỗi", "Lỗi kết nối: " + ex.Message, "OK");
            }
            finally
            {
                loadingIndicator.IsVisible = false;
                loadingIndicator.IsRunning = false;
            }
        }

        private async void OnContinueShoppingClicked(object sender, System.EventArgs e)
        {
            await Shell.Current.GoToAsync("//Product");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadCart();
            // The messenger throws if the same recipient registers twice for one message type, so
            // this depends on OnDisappearing unregistering first.
            WeakReferenceMessenger.Default.Register<CartUpdatedMessage>(this, (r, m) =>
            {
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            WeakReferenceMessenger.Default.Unregister<CartUpdatedMessage>(this);
        }


        // Refresh
        void RefreshView_Refreshing(System.Object sender, System.EventArgs e)
        {
            // LoadCart is not awaited, so the pull indicator stops at once and loadingIndicator
            // shows the fetch instead.
            LoadCart();
            RefreshView.IsRefreshing = false;
        }

        // Kết quả trả về khi đặt hàng
        public class OrderSubmitResponse
        {
            /// <summary>
            /// Shape of the order submit reply; checkout deserializes into it but reads neither
            /// value.
            /// </summary>
            public bool Success { get; set; }
            public int OrderId { get; set; }
        }
    }
}
