/*
 * Code-behind for an about page whose layout is compiled from its paired XAML at build time. It
 * reacts to two taps by handing navigation to NavigationManager. One tap opens the settings page
 * by name, and the other shows a popup with a privacy policy text in Turkish and English.
 */
using System;
using System.Linq;
using Brarito.Shared;
using Brarito.Pattern.Client.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AboutPage : ContentPage
{
    public AboutPage()
    {
        // Builds the controls declared in the paired XAML file, so it must run before any named
        // element of the page is touched.
        InitializeComponent();
    }

    /// <summary>
    /// The target is passed as a string, and nameof keeps that string matching the class name if
    /// SettingsPage is renamed.
    /// </summary>
    void Settings_Tapped(System.Object sender, EventArgs e) =>
         NavigationManager.PageNavigate(nameof(SettingsPage));

    /// <summary>
    /// A new popup is built on every tap. The body holds the Turkish text first, then the English
    /// one after a blank line, so an edit to one language needs the same edit in the other. The
    /// three flags and the two text and image-name pairs at the end go unchanged to MessagePopup,
    /// which defines their meaning.
    /// </summary>
    void PrivacyPolicy_Tapped(System.Object sender, EventArgs e) =>
        NavigationManager.PopupNavigate(new MessagePopup("Gizlilik Sözleşmesi",
        "Türkçe:\n" +
        "Bu uygulamada sizden bazı temel bilgileri alırız. Bunlar isim, e-posta adresi ve ip adresidir. İsim ve e-posta adresinizi profil " +
        "oluşturmada kullanırız, ip adresiniz ise güvenlik amaçlıdır. Sizden aldığımız veriler 3. şahıs kurum veya kuruluşlar ile paylaşılmaz. Tüm veriler uçtan uca şifreleme ile korunur. " +
        "Kullanıcılar aralarındaki etkileşimden, yaptığı yorumlardan ve tıkladığı bağlantılardan yalnızca kendi sorumludur. Bahsi geçen konularda Brarito sorumlu tutulamaz. " +
        "Satın alma işlemleri iade edilemez. Bir ürün satın alırken bu bilgiyi kabul ettiğiniz varsayılır. " +
        "Bu uygulamadaki tüm içerikler fansub grupları tarafından hazırlanmıştır. Brarito yalnızca bunların bir arada ve düzenli şekilde gösterimini sağlar. Eğer telif hakkı sahibiyseniz, Mağazada belirtilen e-posta adresinden bize ulaşabilirsiniz. " +
        "Yukarıda belirtilen gizlilik sözleşmesini uygulamayı yüklediğiniz an kabul etmiş sayılırsınız.\n\n" +
        "English:\n" +
        "In this application, we ask you for some basic information. These are name, email address and ip address. We use your name and email address to create a profile, and your ip address is for security purposes. " +
        "The data we collect from you is not shared with third-party institutions or organizations. All data is protected with end-to-end encryption. Users are solely responsible for their interaction, comments and links they click on. Brarito cannot be held liable for the aforementioned issues. " +
        "Purchase transactions are non-refundable. When you buy a product, you are assumed to accept this information. " +
        "All content in this application is prepared by fansub groups. Brarito only provides a unified and orderly display of them. If you are the copyright holder, you can contact us from the email address specified in the Store. " +
        "You are deemed to have accepted the privacy agreement stated above when you install the application.",
        false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
}
