// Stand-in of the Flex sign-in service (part of Flex.Desktop.Common): signs in the local user
// against the cloud stand-in's store, keeping the session under Constants.AppDataDir. See README.md.
using System;
using System.IO;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using Xbim.Flex.Client;

namespace Flex.Desktop.Common
{
    /// <summary>The user's sign-in state.</summary>
    public static class LogInService
    {
        private static string SessionFile => Path.Combine(Constants.AppDataDir, "session.txt");

        public static event EventHandler<LoginServiceChangeEventArgs> LoggedInStatusChanged;

        public static bool IsLoggedIn => AccessToken != null;
        public static bool IsAuthorising { get; private set; }
        public static string AccessToken { get; private set; }
        public static string Email { get; private set; }
        public static IPrincipal User { get; private set; }

        /// <summary>Silent sign-in works when an earlier session was kept.</summary>
        public static bool SupportsSilentLogin => File.Exists(SessionFile);

        public static string GetSignInStatus() => IsLoggedIn ? "Sign Out" : "Sign In";

        public static string GetToolTip() => IsLoggedIn ? $"Signed in as {Email}. Click to sign out of Flex" : "Sign in to Flex";

        /// <summary>Signs the local user in; the window would own the sign-in page.</summary>
        public static Task SignInAsync(Window owner) => SignInAsync();

        public static Task SilentLogin() => SupportsSilentLogin ? SignInAsync() : Task.CompletedTask;

        private static Task SignInAsync()
        {
            IsAuthorising = true;
            try
            {
                var name = Environment.UserName;
                AccessToken = CloudStore.IssueToken(name);
                Email = name + "@" + Environment.MachineName.ToLowerInvariant() + ".local";
                User = new GenericPrincipal(new GenericIdentity(name), new string[0]);
                File.WriteAllText(SessionFile, name);
            }
            finally
            {
                IsAuthorising = false;
            }
            LoggedInStatusChanged?.Invoke(null, new LoginServiceChangeEventArgs(true));
            return Task.CompletedTask;
        }

        public static Task SignOutAsync()
        {
            if (AccessToken != null)
                CloudStore.RevokeToken(AccessToken);
            AccessToken = null;
            Email = null;
            User = null;
            File.Delete(SessionFile);
            LoggedInStatusChanged?.Invoke(null, new LoginServiceChangeEventArgs(false));
            return Task.CompletedTask;
        }
    }
}
