/*
 * Starts Android's Google sign-in screen and hands the outcome to the callback given to Login: a
 * GoogleUser with name and e-mail on success, or null and an error message on failure. Only the
 * latest callback is kept, and Instance points at the newest object so the activity's result can
 * reach it.
 */
using System;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Brarito.Pattern.Client.Models;

[assembly: Xamarin.Forms.Dependency(typeof(Brarito.Droid.GoogleManager))]

namespace Brarito.Droid
{
    /// <summary>
    /// Google sign-in for GoogleAccountManager. The result comes back through
    /// MainActivity.OnActivityResult (request code 1) into OnAuthCompleted.
    /// </summary>
    public class GoogleManager : IGoogleManager
    {
        Action<GoogleUser, string> onLoginComplete;

        public GoogleManager() => Instance = this;

        public static GoogleManager Instance { get; private set; }

        public void Login(Action<GoogleUser, string> OnLoginComplete)
        {
            onLoginComplete = OnLoginComplete;
            var activity = (Android.App.Activity)Xamarin.Forms.Forms.Context;
            // Request code 1 marks the result that has to be routed back here.
            activity.StartActivityForResult(Auth.GoogleSignInApi.GetSignInIntent(new GoogleApiClient(activity)), 1);
        }

        public void Logout() => Auth.GoogleSignInApi.SignOut(new GoogleApiClient(Xamarin.Forms.Forms.Context));

        public void OnAuthCompleted(GoogleSignInResult result)
        {
            // Without an earlier Login the callback is null and the outcome is dropped.
            if (result.IsSuccess)
                onLoginComplete?.Invoke(new GoogleUser { Name = result.SignInAccount.DisplayName, Email = result.SignInAccount.Email }, null);
            else
                onLoginComplete?.Invoke(null, "Google hesabıyla giriş yapılamadı");
        }
    }
}
