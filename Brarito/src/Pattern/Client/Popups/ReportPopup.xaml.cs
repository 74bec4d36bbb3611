/*
 * Collects and sends a report about an item or one of its comments, chosen by which constructor
 * ids are positive. The constructor sets the button and prompt for the mode, and a length counter
 * tracks the editor text. On confirm, the text is validated, inputs are locked, and the report is
 * posted to the server. The reply either closes the popup with a thanks message or shows an error
 * and unlocks the inputs.
 */
using Brarito.Shared;
using System;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportPopup
    {
        private int MainId { get; }
        private int CommentId { get; }

        public ReportPopup(int mainId = 0, int commentId = 0)
        {
            InitializeComponent();

            MainId = mainId;
            CommentId = commentId;

            // A positive commentId switches to comment-report mode, where the description is
            // optional; otherwise the editor prompts for a required problem description.
            if (commentId > 0)
            {
                apply.Text = "Raporla";
                apply.Icon = "img_flag_report";

                editor.Placeholder = "Açıklama (zorunlu değil)";
            }
            else
                editor.Placeholder = "Sorunu kısaca açıkla";
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Shows current length over the maximum, e.g. 12 characters with MaxLength 200 gives
            // "12/200"; null text counts as 0.
            counter.Text = string.Format("{0}/{1}", ExtensionManager.IsNull(editor.Text) ? 0 : editor.Text.Length, editor.MaxLength);
        }

        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        private void Cancel_ClickTapped(object Data)
        {
            NavigationManager.PopupNavigateBack(this);
        }

        private async void Done_ClickTapped(object Data)
        {
            // IsBusy stops repeated taps from sending duplicate reports while one is in progress.
            if (IsBusy) return;
            IsBusy = true;

            // Text is required only outside comment mode and must be at least 3 characters, so
            // "ab" is rejected and IsBusy is cleared to allow a retry.
            if (CommentId <= 0)
                if (ExtensionManager.IsNull(editor.Text) || editor.Text.Length < 3)
                {
                    NavigationManager.PopupNavigate(new MessagePopup("Uyarı", "Mesaj, üç veya üzeri karakter olmalıdır."));
                    IsBusy = false;
                    return;
                }

            bool isSuccess = true;

            loading.IsLoading = true;
            editor.IsEnabled = apply.IsEnabled = false;
            editor.Opacity = apply.Opacity = 0.5d;

            string description = ExtensionManager.RemoveNewLines(ExtensionManager.ToTrimAll(editor.Text));

            var userInfo = DatabaseManager.CurrentUser.GetUserInfo();
            // The payload joins user id, MainId, CommentId and the serialized description with
            // commas, e.g. "5,12,0,…" for an item report.
            var result = await ServiceManager.PostRequest("SendReport", ExtensionManager.ToTransfer($"{userInfo.UserId},{MainId},{CommentId},{Compress.Serialize(description)}"));
            // If another popup took over during the request, stop without touching this one's UI;
            // IsBusy stays set.
            if (NavigationManager.CurrentPopup != this) return;

            // An empty reply means no connection and "Failed" means a server error; any other
            // reply counts as success.
            switch (result)
            {
                case "":
                    isSuccess = false;
                    NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası", "Sunucu bağlantısı kurulamadı! Lütfen kısa süre sonra tekrar dene."));
                    break;
                case "Failed":
                    isSuccess = false;
                    NavigationManager.PopupNavigate(new MessagePopup("Hata", "Yorum gönderilemiyor. Lütfen kısa süre sonra tekrar dene."));
                    break;
            }

            if (isSuccess)
            {
                NavigationManager.PopupNavigateBack(this);
                NavigationManager.PopupNavigate(new MessagePopup("Rapor gönderildi", "Teşekkürler, rapor başarı ile gönderildi. Raporunu en kısa süre içinde inceleyeceğiz."));
            }
            else
            {
                editor.IsEnabled = apply.IsEnabled = true;
                editor.Opacity = apply.Opacity = 1d;
                loading.IsLoading = false;

                IsBusy = false;
            }
        }
    }
}
