using System;

namespace RanchBuddy.Core.Domain
{
    /// <summary>
    /// A member's account (table Accounts). WebContext.Account holds the signed-in one. Password is
    /// the encrypted password (Cryptography.Encrypt with the site's Salt).
    /// </summary>
    public class Account
    {
        public int AccountID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Zipcode { get; set; }
        public string HomePhone { get; set; }
        public string CellPhone { get; set; }
        public string WorkPhone { get; set; }
        public string SecretQuestion { get; set; }
        public string SecretAnswer { get; set; }
        public string Website { get; set; }
        public DateTime? Birthdate { get; set; }
        public int TermID { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime UpdateDate { get; set; }
        public bool EmailVerified { get; set; }
        public Guid VerificationKey { get; set; }
    }
}
