/*
 * Lists product categories from the API in a sidebar and opens a product page for the tapped one;
 * focusing the search bar opens a search page.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Linq;
using DalraVia.Constants;
using DalraVia.Models;

namespace DalraVia.Views
{
    public partial class CategoriesPage : ContentPage
    {
        private HttpClient _httpClient = new HttpClient();

        public CategoriesPage()
        {
            InitializeComponent();
            // Not awaited, so the constructor returns before the categories arrive; failures
            // surface only through the alert.
            LoadSidebarCategories();
        }

        private async void LoadSidebarCategories()
        {
            try
            {
                string url = $"{AppConfig.ApiUrl}/categories";
                var response = await _httpClient.GetStringAsync(url);
                var data = JsonSerializer.Deserialize<CategoryResponse>(response, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                if (data?.Categories != null)
                {
                    // Without a category list in the response, the sidebar is left unchanged and
                    // no error is shown.
                    cvCategorySidebar.ItemsSource = data.Categories;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Lỗi", "Không thể tải danh mục: " + ex.Message, "OK");
            }
        }

        private async void cvCategorySidebar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection.Count == 0) return;

            var selectedItem = e.CurrentSelection.FirstOrDefault() as ProductCategoryModel;
            // Clearing lets the same category be tapped again; it re-raises this event with an
            // empty selection, which the check above skips.
            cvCategorySidebar.SelectedItem = null;

            if (selectedItem != null)
            {
                await Navigation.PushAsync(new ProductsPage(selectedItem.Id, selectedItem.Name));
            }
        }

        private async void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            await Navigation.PushAsync(new SearchPage());
            ((SearchBar)sender).Unfocus();
        }
    }
}
