using System;
using System.Linq;

namespace RanchBuddy.Core.Services.Impl
{
    /// <summary>
    /// Rules that the site's forms check.
    /// </summary>
    public static class ValidationService
    {
        /// <summary>
        /// True when the password meets the complexity rule (help message 4): it must mix letters
        /// with digits or symbols.
        /// </summary>
        public static bool ValidatePasswordComplexity(string password)
        {
            return password != null && password.Any(Char.IsLetter) && password.Any(c => !Char.IsLetter(c));
        }
    }
}
