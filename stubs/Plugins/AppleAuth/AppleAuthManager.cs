// Stand-in for the Sign in with Apple plug-in (AppleAuth): the platform is not supported, and a login answers with an error on the next Update(); only the members the code calls.
using System;
using System.Collections.Generic;
using AppleAuth.Enums;
using AppleAuth.Interfaces;

namespace AppleAuth.Enums
{
    [Flags]
    public enum LoginOptions { IncludeEmail = 1 }
}

namespace AppleAuth.Interfaces
{
    public interface IPayloadDeserializer { }

    public interface ICredential
    {
        string User { get; }
    }

    public interface IAppleIDCredential : ICredential
    {
        string Email { get; }
        byte[] IdentityToken { get; }
        byte[] AuthorizationCode { get; }
    }

    public interface IAppleError
    {
        int Code { get; }
        string Domain { get; }
        string LocalizedDescription { get; }
        string[] LocalizedRecoveryOptions { get; }
        string LocalizedRecoverySuggestion { get; }
        string LocalizedFailureReason { get; }
    }

    public interface IAppleAuthManager
    {
        void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback);
        void Update();
    }
}

namespace AppleAuth.Native
{
    public class PayloadDeserializer : IPayloadDeserializer { }
}

namespace AppleAuth.Extensions
{
    // The code imports this namespace but calls none of its extensions; a namespace needs a type to exist in the assembly.
    internal static class NamespaceAnchor { }
}

namespace AppleAuth
{
    public struct AppleAuthLoginArgs
    {
        public AppleAuthLoginArgs(LoginOptions options) { }
    }

    public class AppleAuthManager : IAppleAuthManager
    {
        public static bool IsCurrentPlatformSupported => false;

        readonly Queue<Action> pending = new Queue<Action>();

        public AppleAuthManager(IPayloadDeserializer payloadDeserializer) { }

        public void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback) =>
            pending.Enqueue(() => errorCallback(new NotAvailableError()));

        // Callbacks are delivered here, on the caller's frame, as the plug-in does.
        public void Update()
        {
            while (pending.Count > 0) pending.Dequeue()();
        }

        class NotAvailableError : IAppleError
        {
            public int Code => 1000;
            public string Domain => "AppleAuth";
            public string LocalizedDescription => "Sign in with Apple is not available on this platform";
            public string[] LocalizedRecoveryOptions => null;
            public string LocalizedRecoverySuggestion => "";
            public string LocalizedFailureReason => "Not supported";
        }
    }
}
