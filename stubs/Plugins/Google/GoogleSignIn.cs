// Stand-in for the Google Sign-In plug-in (namespace Google): sign-in is not available (SignIn faults with a SignInException) unless a test sets GoogleSignIn.TestUser; only the members the code calls.
using System;
using System.Threading.Tasks;

namespace Google
{
    public enum GoogleSignInStatusCode { DeveloperError }

    public class GoogleSignInConfiguration
    {
        public bool RequestIdToken, UseGameSignIn, RequestAuthCode, RequestEmail;
    }

    public class GoogleSignInUser
    {
        public string Email { get; set; }
        public string UserId { get; set; }
    }

    public class GoogleSignIn
    {
        public static GoogleSignInConfiguration Configuration { get; set; }
        public static GoogleSignIn DefaultInstance { get; } = new GoogleSignIn();

        // Set only by a test: SignIn then returns this user.
        public static GoogleSignInUser TestUser;

        public Task<GoogleSignInUser> SignIn() => TestUser != null
            ? Task.FromResult(TestUser)
            : Task.FromException<GoogleSignInUser>(new SignInException(GoogleSignInStatusCode.DeveloperError, "Google sign-in is not available"));

        public void SignOut() { }

        public class SignInException : Exception
        {
            public GoogleSignInStatusCode Status { get; }
            public SignInException(GoogleSignInStatusCode status, string message) : base(message) { Status = status; }
        }
    }
}
