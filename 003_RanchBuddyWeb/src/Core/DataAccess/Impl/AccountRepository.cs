/*
 * Maps the table Accounts to Account objects through Database.Query and Database.Execute, binding
 * each value as a positional parameter @p0, @p1 and so on. Columns sets one column order that the
 * SELECTs, the INSERT and the values array of SaveAccount all share, and Map turns each row back
 * into an Account.
 */
using System;
using System.Data;
using System.Linq;
using RanchBuddy.Core.Domain;

namespace RanchBuddy.Core.DataAccess.Impl
{
    /// <summary>
    /// Reads and writes the table Accounts.
    /// </summary>
    public class AccountRepository
    {
        private const string Columns = "AccountID, Username, Password, Email, FirstName, LastName, Zipcode, HomePhone, CellPhone, " +
            "WorkPhone, SecretQuestion, SecretAnswer, Website, Birthdate, TermID, CreateDate, UpdateDate, EmailVerified, VerificationKey";

        public Account GetAccountByUsername(string username)
        {
            // FirstOrDefault gives null when no row has this username.
            return Database.Query("SELECT " + Columns + " FROM Accounts WHERE Username = @p0", Map, username).FirstOrDefault();
        }

        public Account GetAccountByEmail(string email)
        {
            return Database.Query("SELECT " + Columns + " FROM Accounts WHERE Email = @p0", Map, email).FirstOrDefault();
        }

        /// <summary>
        /// Whether an account holds this verification key (the key of the registration mail's link).
        /// </summary>
        public bool KeyExists(Guid key)
        {
            // Each matching row maps to true, so Any tells whether one exists; the key is compared
            // in the same string form that SaveAccount stores.
            return Database.Query("SELECT 1 FROM Accounts WHERE VerificationKey = @p0", r => true, key.ToString()).Any();
        }

        /// <summary>
        /// Marks the email of the account that holds this verification key as verified.
        /// </summary>
        public void VerifyEmail(Guid key)
        {
            Database.Execute("UPDATE Accounts SET EmailVerified = 1 WHERE VerificationKey = @p0", key.ToString());
        }

        /// <summary>
        /// Inserts an account whose AccountID is 0, and gives it the new row's ID; updates any other.
        /// </summary>
        public void SaveAccount(Account a)
        {
            // Entry i binds @pi, from AccountID as @p0 to VerificationKey as @p18.
            object[] values = { a.AccountID, a.Username, a.Password, a.Email, a.FirstName, a.LastName, a.Zipcode, a.HomePhone, a.CellPhone,
                a.WorkPhone, a.SecretQuestion, a.SecretAnswer, a.Website, a.Birthdate, a.TermID, a.CreateDate, a.UpdateDate,
                a.EmailVerified, a.VerificationKey.ToString() };
            // An ID of 0 means the account is not yet stored; in an update, @p0 only picks the row
            // in the WHERE clause and is never written.
            if (a.AccountID == 0)
            {
                // Database.Execute binds this null as DBNull.Value, not as 0.
                values[0] = null;
                Database.Execute("INSERT INTO Accounts (" + Columns + ") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, " +
                    "@p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18)", values);
                // The new ID is read back by username, so this relies on usernames being unique in
                // the table.
                a.AccountID = GetAccountByUsername(a.Username).AccountID;
            }
            else
                Database.Execute("UPDATE Accounts SET Username = @p1, Password = @p2, Email = @p3, FirstName = @p4, LastName = @p5, " +
                    "Zipcode = @p6, HomePhone = @p7, CellPhone = @p8, WorkPhone = @p9, SecretQuestion = @p10, SecretAnswer = @p11, " +
                    "Website = @p12, Birthdate = @p13, TermID = @p14, CreateDate = @p15, UpdateDate = @p16, EmailVerified = @p17, " +
                    "VerificationKey = @p18 WHERE AccountID = @p0", values);
        }

        /// <summary>
        /// A NULL TermID becomes 0 and a NULL Birthdate becomes null; Username, Password, Email,
        /// the dates and VerificationKey have no DBNull check, so a NULL in any of them throws.
        /// </summary>
        private static Account Map(IDataRecord r)
        {
            return new Account
            {
                AccountID = Convert.ToInt32(r["AccountID"]),
                Username = (string)r["Username"],
                Password = (string)r["Password"],
                Email = (string)r["Email"],
                FirstName = Text(r["FirstName"]),
                LastName = Text(r["LastName"]),
                Zipcode = Text(r["Zipcode"]),
                HomePhone = Text(r["HomePhone"]),
                CellPhone = Text(r["CellPhone"]),
                WorkPhone = Text(r["WorkPhone"]),
                SecretQuestion = Text(r["SecretQuestion"]),
                SecretAnswer = Text(r["SecretAnswer"]),
                Website = Text(r["Website"]),
                Birthdate = r["Birthdate"] is DBNull ? (DateTime?)null : Convert.ToDateTime(r["Birthdate"]),
                TermID = r["TermID"] is DBNull ? 0 : Convert.ToInt32(r["TermID"]),
                CreateDate = Convert.ToDateTime(r["CreateDate"]),
                UpdateDate = Convert.ToDateTime(r["UpdateDate"]),
                EmailVerified = Convert.ToBoolean(r["EmailVerified"]),
                VerificationKey = new Guid((string)r["VerificationKey"])
            };
        }

        /// <summary>
        /// A database NULL becomes null; any other value must already be a string.
        /// </summary>
        private static string Text(object value)
        {
            return value is DBNull ? null : (string)value;
        }
    }
}
