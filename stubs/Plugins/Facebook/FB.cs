// Stand-in for the Facebook SDK (Facebook.Unity): initialises, but sign-in is not available (every login answers "not available") unless a test sets FB.TestProfile; only the members the code calls.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>
    /// Init, the logins and API run their callback synchronously inside the call, unlike the
    /// Facebook SDK, whose login and Graph requests answer later. LogOut only clears the flag. API
    /// ignores the query and the method and gives only the test profile's id and email.
    /// </summary>
    public enum HttpMethod { GET }
    public enum LoginTracking { LIMITED }

    public interface IResult
    {
        bool Cancelled { get; }
        string Error { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    class Result : ILoginResult
    {
        public bool Cancelled { get; set; }
        public string Error { get; set; }
        public string RawResult { get; set; } = "";
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public override string ToString() => Error ?? RawResult;
    }

    public class Profile
    {
        public string UserID { get; }
        public string Email { get; }
        public Profile(string userID, string email) { UserID = userID; Email = email; }
    }

    public class AccessToken
    {
        public string UserId { get; }
        AccessToken(string userId) { UserId = userId; }
        public static AccessToken CurrentAccessToken => FB.IsLoggedIn ? new AccessToken(FB.TestProfile.UserID) : null;
    }

    public static class FB
    {
        const string NotAvailable = "Facebook sign-in is not available";

        // Set only by a test: logins then succeed as this user.
        public static Profile TestProfile;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback) => callback(LogIn());

        public static void LogOut() => IsLoggedIn = false;

        public static void API(string query, HttpMethod method, Action<IResult> callback)
        {
            var result = new Result();
            if (IsLoggedIn)
            {
                result.ResultDictionary["id"] = TestProfile.UserID;
                result.ResultDictionary["email"] = TestProfile.Email;
            }
            else
            {
                result.Error = NotAvailable;
                result.ResultDictionary["error"] = NotAvailable;
            }
            callback(result);
        }

        static ILoginResult LogIn()
        {
            IsLoggedIn = TestProfile != null;
            return IsLoggedIn ? new Result() : new Result { Error = NotAvailable };
        }

        public static class Mobile
        {
            public static void LoginWithTrackingPreference(LoginTracking tracking, IEnumerable<string> permissions, string nonce, Action<ILoginResult> callback) => callback(LogIn());
            public static Profile CurrentProfile() => IsLoggedIn ? TestProfile : null;
        }
    }
}
