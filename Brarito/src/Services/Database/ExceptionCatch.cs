/*
 * Filters database exceptions. Only a message containing "Disk", compared ignoring case, causes a
 * popup, and only the first such error in the process shows it; every other exception is dropped
 * here.
 */
using System;
using Brarito.Pattern.Client.Popups;
using Brarito.Shared;
using Xamarin.Forms;
namespace Brarito.Services.Database
{
    public class ExceptionCatch
    {
        /// <summary>
        /// Static and only ever set to true, so the popup appears at most once per process.
        /// </summary>
        private static bool NoDiskSpace { get; set; } = false;
        public static void Execute(Exception ex)
        {
            if (ex.Message.Search("Disk", StringComparison.CurrentCultureIgnoreCase)) {
                if (NoDiskSpace)
                    return;
                NoDiskSpace = true;
                NavigationManager.PopupNavigate(new MessagePopup("Disk dolu", "Cihazında yeteri kadar boş alan yok, uygulama istenildiği gibi çalışmayabilir. Veri kayıplarını engellemek için cihazında yer aç.", false, false, false, "Anladım", "img_forward", "Geç", "img_cancel"));
            }
        }
    }
}
