/*
 * Drives the account, support and news screens through the phone's text commands, then checks the
 * screen, the log of alerts, launches and shares, and the requests sent. Each test starts its own
 * session and API server. The animation checks read view properties on the UI thread through
 * Phone.Ui.Invoke and compare two samples taken a short time apart.
 */
using DalraVia.Components;
using DalraVia.Controls;
using DalraVia.Models;
using DalraVia.Pages;

namespace DalraVia.Tests;

public class AccountNewsTests
{
    /// <summary>
    /// Fills the entries by the fixed screen numbers 1, 2 and 3 rather than looking them up, so it
    /// depends on the three password entries being the page's first numbered elements, in that
    /// order.
    /// </summary>
    private static void ChangePassword(AppSession app, string current, string next, string confirm)
    {
        app.Do($"type 1 {current}");
        app.Do($"type 2 {next}");
        app.Do($"type 3 {confirm}");
        app.Tap("[Xác nhận]");
    }

    [Fact]
    public async Task ChangePasswordTakesTheServersAnswerAndTheNewPasswordHolds()
    {
        await using var app = await AppSession.Start();
        app.Do("tab ChangePassword");

        ChangePassword(app, "sai-mat-khau", "moi12345", "moi12345");
        Assert.Contains("[Lỗi] Mật khẩu hiện tại không đúng.", app.Log);

        ChangePassword(app, "matkhau123", "moi12345", "moi12345");
        Assert.Contains("[Thành công] Đổi mật khẩu thành công.", app.Log);

        ChangePassword(app, "matkhau123", "khac6789", "khac6789");
        // The log keeps every earlier message, so Contains would already pass here; counting
        // occurrences shows the old password was refused a second time, and the next count shows
        // the new one was accepted.
        Assert.Equal(2, app.Log.Split("Mật khẩu hiện tại không đúng.").Length - 1);
        ChangePassword(app, "moi12345", "khac6789", "khac6789");
        Assert.Equal(2, app.Log.Split("Đổi mật khẩu thành công.").Length - 1);
    }

    [Fact]
    public async Task ChangePasswordChecksEmptyFieldsAndTheConfirmationItself()
    {
        await using var app = await AppSession.Start();
        app.Do("tab ChangePassword");

        app.Tap("[Xác nhận]");
        Assert.Contains("[Lỗi] Vui lòng nhập đầy đủ thông tin.", app.Log);

        ChangePassword(app, "matkhau123", "moi12345", "moi1234");
        Assert.Contains("[Lỗi] Mật khẩu xác nhận không khớp.", app.Log);
        // No change-password request went out in either case, so the empty-field and mismatch
        // checks are made in the app before any call.
        Assert.Equal(0, app.Sent("POST /api/change-password"));
    }

    [Fact]
    public async Task TheSupportButtonShowsItsShortcutsEachOpensItsAddressAndATapHidesThem()
    {
        await using var app = await AppSession.Start();
        Assert.DoesNotContain("Zalo", app.Screen);

        app.Tap("<hỗ trợ>");
        app.Tap("Zalo");
        app.Tap("Messenger");
        app.Tap("Gọi điện");
        Assert.Contains("[mở] https://zalo.me/0901234567", app.Log);
        Assert.Contains("[mở] https://m.me/examplepage", app.Log);
        Assert.Contains("[mở] tel:0901234567", app.Log);

        Assert.DoesNotContain("Zalo", app.Tap("<hỗ trợ>"));

        // Moved and then taken off its page, the button stops pulsing; put back, it pulses again.
        var layout = app.Phone.Ui.Invoke(() => (Layout)((ContentPage)app.Phone.CurrentPage).Content);
        var button = app.Phone.Ui.Invoke(() => layout.Children.OfType<SupportButtonView>().Single());
        var icon = app.Phone.Ui.Invoke(() => button.FindByName<View>("IconSupportAgent"));
        double Scale() => app.Phone.Ui.Invoke(() => icon.Scale);
        // Removing, re-adding and removing again in one step checks that a reattach followed by a
        // detach still leaves the pulse stopped.
        app.Phone.Ui.Invoke(() => { layout.Remove(button); layout.Add(button); layout.Remove(button); });
        // The 2000 ms wait lets a running pulse cycle end; two samples 300 ms apart must then
        // match, which fails while the icon is still scaling.
        await Task.Delay(2000);
        var resting = Scale();
        await Task.Delay(300);
        Assert.Equal(resting, Scale());
        app.Phone.Ui.Invoke(() => layout.Add(button));
        await Task.Delay(600);
        // 600 ms after the button is added back, the icon must be scaled above 1.08, so the pulse
        // restarts on attach.
        Assert.True(Scale() > 1.08, $"scale {Scale()}");

        Assert.Contains("<hỗ trợ>", app.Do("tab Cart"));
    }

    /// <summary>
    /// The body is HTML with tags, so the tests can tell the plain text drawn on screen from the
    /// markup handed to the web view.
    /// </summary>
    private static Article Article(string? imageUrl) => new()
    {
        Title = "Cách phòng cảm cúm mùa đông",
        ImageUrl = imageUrl,
        FormattedModifiedDate = new DateTime(2026, 12, 1),
        TeaserAndBody = "<p>Giữ ấm cơ thể và <b>rửa tay</b> thường xuyên.</p>",
    };

    [Fact]
    public async Task ANewsArticleShowsItselfGoesBackAndSharesItsTitle()
    {
        // The input line is what the action sheet reads when it opens, so the menu tap below picks
        // the share option.
        await using var app = await AppSession.Start(input: "Chia sẻ\n");
        var page = app.Open(() => new NewsDetailPage(Article("https://example.org/cum.png")));

        Assert.Contains("Cách phòng cảm cúm mùa đông", app.Screen);
        Assert.Contains("Dec 01, 2026", app.Screen);
        Assert.Contains("<ảnh https://example.org/cum.png>", app.Screen);
        // ▬ is drawn by the image skeleton, which must not show when the article has an image.
        Assert.DoesNotContain("▬", app.Screen);
        Assert.Contains("Giữ ấm cơ thể và rửa tay thường xuyên.", app.Screen);
        // The web view gets the body wrapped in a full HTML document, with the body markup
        // unchanged just before the closing tags.
        var html = app.Phone.Ui.Invoke(() => ((HtmlWebViewSource)page.FindByName<WebView>("HtmlViewer").Source).Html);
        Assert.StartsWith("<!DOCTYPE html>", html);
        Assert.EndsWith("<p>Giữ ấm cơ thể và <b>rửa tay</b> thường xuyên.</p></body></html>", html);

        app.Tap("(⋮)");
        Assert.Contains("[chia sẻ] Cách phòng cảm cúm mùa đông: Cách phòng cảm cúm mùa đông", app.Log);

        Assert.StartsWith("=== Sản phẩm ===", app.Tap("(←)"));
    }

    [Fact]
    public async Task ANewsArticleWithoutAnImageShowsTheSkeleton()
    {
        await using var app = await AppSession.Start();

        var page = app.Open(() => new NewsDetailPage(Article(null)));

        Assert.DoesNotContain("<ảnh", app.Screen);
        Assert.Contains("▬", app.Screen);

        // Taken off the page, the skeleton's shimmer stops after its sweep.
        var skeleton = app.Phone.Ui.Invoke(() => ((Layout)page.FindByName<WebView>("HtmlViewer").Parent.Parent).Children.OfType<SkeletonImage>().Single());
        var shimmer = app.Phone.Ui.Invoke(() => skeleton.FindByName<View>("ShimmerEffect"));
        app.Phone.Ui.Invoke(() => ((Layout)skeleton.Parent).Remove(skeleton));
        // The 1500 ms wait leaves time for the sweep in progress to end before the two samples are
        // compared.
        await Task.Delay(1500);
        var x = app.Phone.Ui.Invoke(() => shimmer.TranslationX);
        await Task.Delay(300);
        Assert.Equal(x, app.Phone.Ui.Invoke(() => shimmer.TranslationX));
    }
}
