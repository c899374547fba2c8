/*
 * Shows one article through a NewsDetailViewModel, which is built for it and serves as the page's
 * bindings.
 */
using DalraVia.Models;
using DalraVia.ViewModels;

namespace DalraVia.Pages;

public partial class NewsDetailPage : ContentPage
{
    public NewsDetailPage(Article article)
    {
        InitializeComponent();
        BindingContext = new NewsDetailViewModel(article);
    }
}
