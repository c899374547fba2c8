/*
 * Backs the news detail page with the article and two commands. One pops the page off the Shell's
 * navigation stack. The other opens an action sheet and shares the article only when its share
 * button is picked, with the title as both the share title and the text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DalraVia.Models;

namespace DalraVia.ViewModels;

public partial class NewsDetailViewModel : ObservableObject
{
    public NewsDetailViewModel(Article article)
    {
        Article = article;
    }

    public Article Article { get; }

    [RelayCommand]
    private async Task GoBack()
    {
        await Shell.Current.Navigation.PopAsync();
    }

    [RelayCommand]
    private async Task ShowActionSheet()
    {
        var choice = await Shell.Current.CurrentPage.DisplayActionSheetAsync(Article.Title, "Hủy", null, "Chia sẻ");
        if (choice == "Chia sẻ")
        {
            await Share.Default.RequestAsync(new ShareTextRequest { Title = Article.Title, Text = Article.Title });
        }
    }
}
