/*
 * Backs a profile settings page where the user edits nickname, about text, avatar, border, title,
 * background and list visibility. The constructor reads the stored user info, resolves each id to
 * a display value through the client lookup lists, and only then sets isLoadedAll. From that
 * point, each edit to a tracked property sets IsSettingsChanged. The pick commands open popups
 * preselected with the current id, and they write the picked item back through the same tracked
 * setters. Saving validates the nickname, maps the display values back to ids, sends them to
 * UpdateManager, and copies them into the local user info only after a "Success" reply.
 */
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Popups;
using Brarito.Shared;
using MvvmHelpers;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;
using static Brarito.Pattern.Client.Popups.AvatarPickPopup;
using static Brarito.Pattern.Client.Popups.BackgroundPickPopup;
using static Brarito.Pattern.Client.Popups.BorderPickPopup;
using static Brarito.Pattern.Client.Popups.TitlePickPopup;

namespace Brarito.Pattern.Client.ViewModels
{
    public class UserSettingsPageViewModel : BaseViewModel
    {
        private Avatar avatar;
        private Border border;

        private string title;
        private string nickName;
        private string about;
        private string background;
        private string email;

        private bool isHideLists;

        /// <summary>
        /// Stays false while the constructor assigns the loaded values, so those first assignments
        /// do not count as user edits; it is set true as the constructor's last step.
        /// </summary>
        private bool isLoadedAll;
        private bool isSettingsChanged;
        private bool isShowWarning;
        /// <summary>
        /// Separate from IsBusy because SaveCommand clears IsBusy as soon as the async void
        /// SaveChanges reaches its first await; this flag blocks a second save until the first one
        /// finishes or fails.
        /// </summary>
        private bool isSaveBusy;

        public Avatar Avatar 
        { 
            get => avatar;
            set
            {
                if (isLoadedAll)
                {
                    // An edit counts as a change when the Id differs, not the reference, so
                    // re-picking the same avatar leaves the flag alone; if no avatar was set
                    // before, any assignment counts.
                    if (avatar.IsNull() || avatar.Id != value.Id)
                        IsSettingsChanged = true;
                }
                SetProperty(ref avatar, value);
            }
        }
        public Border Border
        { 
            get => border;
            set
            {
                if (isLoadedAll)
                {
                    if (border.IsNull() || border.Id != value.Id)
                        IsSettingsChanged = true;
                }
                SetProperty(ref border, value);
            }
        }
        public string Background
        {
            get => background;
            set
            {
                // Strings compare by value here, so setting the same image text again does not
                // flag a change.
                if (isLoadedAll && background != value)
                    IsSettingsChanged = true;
                SetProperty(ref background, value);
            }
        }
        public string Title
        { 
            get => title;
            set
            {
                if (isLoadedAll && title != value)
                    IsSettingsChanged = true;
                SetProperty(ref title, value);
            }
        }
        public string Nickname
        {
            get => nickName;
            set
            {
                if (isLoadedAll && nickName != value)
                    IsSettingsChanged = true;
                SetProperty(ref nickName, value);
            }
        }
        public string About
        {
            get => about;
            set
            {
                if (isLoadedAll && about != value)
                    IsSettingsChanged = true;
                SetProperty(ref about, value);
            }
        }
        public bool IsListsHide
        {
            get => isHideLists;
            set
            {
                if (isLoadedAll && isHideLists != value)
                    IsSettingsChanged = true;
                SetProperty(ref isHideLists, value);
            }
        }
        /// <summary>
        /// Email is shown only: it is neither change-tracked nor included in the data SaveChanges
        /// sends.
        /// </summary>
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        /// <summary>
        /// Only ever set to true within this class; saving navigates away rather than resetting it.
        /// </summary>
        public bool IsSettingsChanged
        {
            get => isSettingsChanged;
            set => SetProperty(ref isSettingsChanged, value);
        }
        public bool IsShowWarning
        {
            get => isShowWarning;
            set => SetProperty(ref isShowWarning, value);
        }

        public ICommand BackCommand { get; }
        public ICommand TitlePickCommand { get; }
        public ICommand AvatarPickCommand { get; }
        public ICommand BorderPickCommand { get; }
        public ICommand BackgroundPickCommand { get; }
        public ICommand DontShowWarningCommand { get; }
        public ICommand SaveCommand { get; }

        public UserSettingsPageViewModel()
        {
            // Each command sets IsBusy around its body and uses !IsBusy as its CanExecute, so the
            // commands share one busy state.
            BackCommand = new Command((sender) =>
            {
                IsBusy = true;
                NavigationManager.PageNavigateBack();
                IsBusy = false;
            },
            (sender) => !IsBusy);
            TitlePickCommand = new Command((sender) =>
            {
                IsBusy = true;
                // Title holds a name, not an id, so the popup's preselection is found by name. An
                // empty or unknown name makes Find return null, and the popup opens with 0.
                Title title = DatabaseManager.CurrentClient.GetTitleList().Find(t => t.Name == Title);
                TitlePickPopup titlePopup = new TitlePickPopup(title.IsNull() ? 0 : title.Id);
                titlePopup.TitlePicked += (t) => 
                { 
                    // The picked id is turned back into a name; the Title setter then flags a
                    // change only if the name differs.
                    Title = DatabaseManager.CurrentClient.GetTitle(t).Name;
                };
                NavigationManager.PopupNavigate(titlePopup);
                IsBusy = false;
            },
            (sender) => !IsBusy);
            AvatarPickCommand = new Command((sender) =>
            {
                IsBusy = true;
                // Unlike title and border, the avatar keeps its own object, so its Id is used
                // directly for the preselection.
                AvatarPickPopup avatarPopup = new AvatarPickPopup(Avatar.IsNull() ? 0 : Avatar.Id);
                avatarPopup.AvatarPicked += (a) =>
                {
                    Avatar = DatabaseManager.CurrentClient.GetAvatar(a);
                };
                NavigationManager.PopupNavigate(avatarPopup);
                IsBusy = false;
            },
            (sender) => !IsBusy);
            BorderPickCommand = new Command((sender) =>
            {
                IsBusy = true;
                // The current border is matched by image rather than Id to find the preselection;
                // no match, or no current border, opens the popup with 0.
                Border border = DatabaseManager.CurrentClient.GetBorderList().Find(t => t.Image == Border?.Image);
                BorderPickPopup borderPopup = new BorderPickPopup(border.IsNull() ? 0 : border.Id);
                borderPopup.BorderPicked += (b) =>
                {
                    Border = DatabaseManager.CurrentClient.GetBorder(b);
                };
                NavigationManager.PopupNavigate(borderPopup);
                IsBusy = false;
            },
            (sender) => !IsBusy);
            BackgroundPickCommand = new Command((sender) =>
            {
                IsBusy = true;
                // Background holds an anime's image string, so the matching anime is found by
                // Image to get the id for the preselection.
                Anime anime = DatabaseManager.CurrentClient.GetAnimeList().Find(t => t.Image == Background);
                BackgroundPickPopup backgroundPopup = new BackgroundPickPopup(anime.IsNull() ? 0 : anime.Id);
                backgroundPopup.BackgroundPicked += (b) =>
                {
                    Background = DatabaseManager.CurrentClient.GetAnime(b).Image;
                };
                NavigationManager.PopupNavigate(backgroundPopup);
                IsBusy = false;
            },
            (sender) => !IsBusy);
            DontShowWarningCommand = new Command(async (sender) =>
            {
                IsBusy = true;
                // The sender is treated as a View so its animation finishes before the preference
                // is written.
                await (sender as View).PlayAnimation();
                // The assignment expression clears IsShowWarning and stores its value, so the
                // preference becomes "False".
                PreferenceManager.SetPreference("IsShowWarning", (IsShowWarning = false).ToString());
                IsBusy = false;
            },
            (sender) => !IsBusy);
            SaveCommand = new Command((sender) =>
            {
                IsBusy = true;
                // SaveChanges returns at its first await, so IsBusy goes false while the save is
                // still running; isSaveBusy covers that gap.
                SaveChanges();
                IsBusy = false;
            },
            (sender) => !IsBusy);
            // The user info ids are resolved into display values here, before isLoadedAll is set,
            // so none of these setters raises IsSettingsChanged.
            Brarito.Pattern.User.Models.UserInfo userInfo = DatabaseManager.CurrentUser.GetUserInfo();
            Avatar = DatabaseManager.CurrentClient.GetAvatar(userInfo.ImageId);
            Border = DatabaseManager.CurrentClient.GetBorder(userInfo.BorderId);
            Anime backgroundAnime = DatabaseManager.CurrentClient.GetAnime(userInfo.BackgroundId);
            // With no matching anime, Background stays null. The background lookup at save time
            // then finds nothing and sends 0.
            if (!backgroundAnime.IsNull())
                Background = backgroundAnime.Image;
            Title userTitle = DatabaseManager.CurrentClient.GetTitle(userInfo.TitleId);
            Nickname = userInfo.Nickname;
            Title = !userTitle.IsNull() ? userTitle.Name : string.Empty;
            // About is stored in serialized form and turned back into plain text for editing;
            // Compress.Serialize reverses this on save.
            About = !userInfo.About.IsNull() ? Compress.Deserialize(userInfo.About) : string.Empty;
            IsListsHide = userInfo.IsListsHide;
            Email = userInfo.Email;
            IsShowWarning = PreferenceManager.GetPreference("IsShowWarning").ToBool();
            isLoadedAll = true;
        }

        /// <summary>
        /// The steps run in this order: guard against re-entry, validate the nickname, show a
        /// loading popup, call the server, update local data, then navigate back. Each early exit
        /// clears isSaveBusy so a later save can run.
        /// </summary>
        private async void SaveChanges()
        {
            if (isSaveBusy)
                return;
            isSaveBusy = true;
            // Nicknames under three characters are rejected before any lookup or server call; for
            // example, "Al" has length 2 and stops here.
            if (Nickname.Length < 3)
            {
                NavigationManager.PopupNavigate(new MessagePopup("Uyarı", "Görünen ad çok kısa. En az 3 karakter olacak şekilde yeniden düzenle.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                isSaveBusy = false;
                return;
            }
            // The whole nickname must consist of ASCII letters, digits, the listed Turkish letters
            // or whitespace. "Ali Can" passes, while "Ali_1" fails on the underscore.
            if (!Regex.IsMatch(Nickname, "^[a-zA-Z0-9ıöğüşçİÖĞÜŞÇ\\s]+$"))
            {
                NavigationManager.PopupNavigate(new MessagePopup("Uyarı", "Görünen ad, Türkçe karakter ve boşluk dışında özel karakter barındıramaz.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                isSaveBusy = false;
                return;
            }
            LoadingPopup loading = new LoadingPopup();
            NavigationManager.PopupNavigate(loading);
            // As in the pick commands, title and background are mapped from their name and image
            // back to ids; no match is saved as 0.
            Title currentTitle = DatabaseManager.CurrentClient.GetTitleList().Find(t => t.Name == Title);
            Anime currentBackground = DatabaseManager.CurrentClient.GetAnimeList().Find(t => t.Image == Background);
            // Missing values fall back to ids: avatar 0, border 1, title 0 and background 0. The
            // bool goes as 1 or 0, and any reply other than "Success" takes the error path.
            if (await UpdateManager.UpdateUserdata(new ListDictionary
            {
                { "Nickname", Nickname },
                { "About", Compress.Serialize(About) },
                { "ImageId", Avatar.IsNull() ? 0 : Avatar.Id },
                { "BorderId", Border.IsNull() ? 1 : Border.Id },
                { "TitleId", currentTitle.IsNull() ? 0 : currentTitle.Id },
                { "BackgroundId", currentBackground.IsNull() ? 0 : currentBackground.Id },
                { "IsListsHide", IsListsHide ? 1 : 0 }
            }) != "Success")
            {
                loading.Dispose();
                NavigationManager.PopupNavigate(new MessagePopup("Hata", "Bu işlem şuan gerçekleştirilemiyor! Lütfen kısa süre sonra tekrar dene.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                isSaveBusy = false;
                return;
            }
            // The local copy is updated only after the server accepts the change, using the same
            // fallback ids. This keeps local and server state the same.
            Brarito.Pattern.User.Models.UserInfo userInfo = DatabaseManager.CurrentUser.GetUserInfo();
            userInfo.Nickname = Nickname;
            userInfo.About = Compress.Serialize(About);
            userInfo.ImageId = Avatar.IsNull() ? 0 : Avatar.Id;
            userInfo.BorderId = Border.IsNull() ? 1 : Border.Id;
            userInfo.TitleId = currentTitle.IsNull() ? 0 : currentTitle.Id;
            userInfo.BackgroundId = currentBackground.IsNull() ? 0 : currentBackground.Id;
            userInfo.IsListsHide = IsListsHide;
            // The local user info update is run on the main thread.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                DatabaseManager.CurrentUser.UpdateUserInfo(userInfo);
            });
            loading.Dispose();
            // Leaving the page is the only step after a successful save; the loading popup is
            // disposed just before it.
            NavigationManager.PageNavigateBack();
        }
    }
}
