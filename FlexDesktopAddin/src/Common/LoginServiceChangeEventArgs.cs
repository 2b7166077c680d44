using System;

namespace Flex.Desktop.Common
{
    /// <summary>
    /// Raised by LogInService when the user signs in or out.
    /// </summary>
    public class LoginServiceChangeEventArgs : EventArgs
    {
        public LoginServiceChangeEventArgs(bool isLoggedIn)
        {
            IsLoggedIn = isLoggedIn;
        }

        public bool IsLoggedIn { get; }
    }
}
