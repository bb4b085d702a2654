using System;
using System.Collections.Generic;
using RanchBuddy.Core.DataAccess.Impl;
using RanchBuddy.Core.Domain;

namespace RanchBuddy.Core.Services.Impl
{
    /// <summary>
    /// Members' accounts: signing in and out (WebContext.Account), saving, passwords.
    /// </summary>
    public class AccountService
    {
        private readonly AccountRepository repository = new AccountRepository();

        /// <summary>
        /// The open password of the account with this email, or "" when there is none.
        /// </summary>
        public string GetOpenPasswordByEmail(string email)
        {
            return OpenPassword(repository.GetAccountByEmail(email));
        }

        /// <summary>
        /// The open password of the account with this username, or "" when there is none.
        /// </summary>
        public string GetOpenPasswordByUsername(string username)
        {
            return OpenPassword(repository.GetAccountByUsername(username));
        }

        public Account GetAccountByUsername(string username)
        {
            return repository.GetAccountByUsername(username);
        }

        /// <summary>
        /// Signs the visitor in as the account when the password is its own. The sign-in lasts as
        /// long as the visitor's session, with or without rememberMe.
        /// </summary>
        public Status Login(string username, string password, bool rememberMe)
        {
            Account a = repository.GetAccountByUsername(username);
            if (a == null || OpenPassword(a) != password)
                return new Status(Status.StatusTypes.Error, "The username or password is incorrect.");
            new WebContext().Account = a;
            return new Status(Status.StatusTypes.Success);
        }

        public Status Logout()
        {
            new WebContext().Account = null;
            return new Status(Status.StatusTypes.Success);
        }

        /// <summary>
        /// Stores the account unless another account has its username or email.
        /// </summary>
        public Status SaveAccount(Account a)
        {
            List<RuleViolation> violations = new List<RuleViolation>();
            Account other = repository.GetAccountByUsername(a.Username);
            if (other != null && other.AccountID != a.AccountID)
                violations.Add(new RuleViolation("userName", "The username " + a.Username + " is taken. Please choose another."));
            other = repository.GetAccountByEmail(a.Email);
            if (other != null && other.AccountID != a.AccountID)
                violations.Add(new RuleViolation("email", "An account with the email " + a.Email + " exists already."));
            if (violations.Count > 0)
                return new Status(violations);
            repository.SaveAccount(a);
            return new Status(Status.StatusTypes.Success);
        }

        /// <summary>
        /// Gives the account the new password when the current one is right and the new one is
        /// confirmed and meets the length and complexity rules.
        /// </summary>
        public Status ChangePassword(Account a, string currentPassword, string newPassword, string confirmPassword)
        {
            if (OpenPassword(a) != currentPassword || newPassword != confirmPassword
                || newPassword.Length < ConfigurationService.GetMinimumPasswordLength()
                || newPassword.Length > ConfigurationService.GetMaximumPasswordLength()
                || !ValidationService.ValidatePasswordComplexity(newPassword))
                return new Status(Status.StatusTypes.Error);
            a.Password = Cryptography.Encrypt(newPassword, ConfigurationService.Salt);
            a.UpdateDate = DateTime.Now;
            repository.SaveAccount(a);
            return new Status(Status.StatusTypes.Success);
        }

        private static string OpenPassword(Account a)
        {
            return a == null ? String.Empty : Cryptography.Decrypt(a.Password, ConfigurationService.Salt);
        }
    }
}
