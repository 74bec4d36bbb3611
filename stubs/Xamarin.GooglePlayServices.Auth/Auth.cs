// Stand-in for Xamarin.GooglePlayServices.Auth: the Google sign-in calls Brarito's Droid head makes. The account
// chooser is a screen of the device: it answers the sign-in intent with the e-mail and name the person typed.
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;

namespace Android.Gms.Common.Apis
{
    public class GoogleApiClient
    {
        public GoogleApiClient(Context context) => Context = context;

        public Context Context { get; }
    }
}

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static IGoogleSignInApi GoogleSignInApi { get; } = new GoogleSignInApi();
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public interface IGoogleSignInApi
    {
        Intent GetSignInIntent(GoogleApiClient client);
        GoogleSignInResult GetSignInResultFromIntent(Intent data);
        void SignOut(GoogleApiClient client);
    }

    public sealed class GoogleSignInAccount
    {
        internal GoogleSignInAccount(string email, string displayName)
        {
            Email = email;
            DisplayName = displayName;
        }

        public string Email { get; }
        public string DisplayName { get; }
    }

    public sealed class GoogleSignInResult
    {
        internal GoogleSignInResult(GoogleSignInAccount account) => SignInAccount = account;

        public bool IsSuccess => SignInAccount != null;
        public GoogleSignInAccount SignInAccount { get; }
    }

    /// <summary>The chooser's answer travels in the result intent: ExtraEmail and ExtraDisplayName; no e-mail = cancelled.</summary>
    public sealed class GoogleSignInApi : IGoogleSignInApi
    {
        public const string ActionSignIn = "com.google.android.gms.auth.GOOGLE_SIGN_IN";
        public const string ExtraEmail = "email";
        public const string ExtraDisplayName = "displayName";

        /// <summary>The account of the last successful sign-in, until SignOut.</summary>
        public static GoogleSignInAccount LastSignedInAccount { get; private set; }

        public Intent GetSignInIntent(GoogleApiClient client) => new Intent(ActionSignIn);

        public GoogleSignInResult GetSignInResultFromIntent(Intent data)
        {
            var email = data?.GetStringExtra(ExtraEmail);
            if (string.IsNullOrWhiteSpace(email))
                return new GoogleSignInResult(null);
            return new GoogleSignInResult(LastSignedInAccount = new GoogleSignInAccount(email, data.GetStringExtra(ExtraDisplayName)));
        }

        public void SignOut(GoogleApiClient client) => LastSignedInAccount = null;
    }
}
