/*
 * Contract for Google sign-in and sign-out. Login reports back through a callback that takes a
 * GoogleUser and a string.
 */
using System;

namespace Brarito.Pattern.Client.Models
{

    public interface IGoogleManager
    {
        void Login(Action<GoogleUser, string> OnLoginComplete);
        void Logout();
    }
}
