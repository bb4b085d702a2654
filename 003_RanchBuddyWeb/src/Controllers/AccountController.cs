/*
 * Runs the account pages: password reminders, log on and log off, editing the signed-in account,
 * registration, email verification and password changes. Each POST action hands the real work to
 * AccountService, AccountRepository or EmailService. The signed-in account is read from and
 * written back to WebContext. When something fails, the action adds ModelState errors, either
 * under "_FORM" for the whole form or under a field name, and redisplays its view. On success it
 * redirects to a matching Success action. Registration mails a verification key, and
 * VerifyEmailAccount later redeems it.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using System.Security;
using System.Security.Cryptography;

using RanchBuddy.Core.Attributes;
using RanchBuddy.Core.Domain;
using RanchBuddy.Core.Services.Impl;
using RanchBuddy.Core.DataAccess.Impl;

namespace RanchBuddy.Web.Controllers
{
    /// <summary>
    /// Redirects name their target actions through lambdas, so the compiler checks that each target
    /// method exists.
    /// </summary>
    [HandleError]
    public class AccountController : SmartController
    {
        #region Actions
        public ActionResult ForgotPasswordSuccess()
        {
            return View();
        }

        public ActionResult ForgotPassword()
        {
            return View();
        }

        /// <summary>
        /// Tries the email first and then the username. Either path succeeds only when the service
        /// returns a non-empty password, which is then mailed out. Example: an unknown Email with a
        /// matching Username falls through the first branch and succeeds in the second.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult ForgotPassword(string Email, string Username)
        {
            // Echoes the inputs so the redisplayed form keeps them after a failure.
            ViewData["Email"] = Email;
            ViewData["Username"] = Username;

            string Password;

            if (!String.IsNullOrEmpty(Email))
            {
                Password = new AccountService().GetOpenPasswordByEmail(Email);

                if (!String.IsNullOrEmpty(Password))
                {
                    EmailService.SendPasswordReminderEmail(Email, Password);

                    return RedirectToAction(c => c.ForgotPasswordSuccess());
                }
            }

            if (!string.IsNullOrEmpty(Username))
            {
                Password = new AccountService().GetOpenPasswordByUsername(Username);

                if (!String.IsNullOrEmpty(Password))
                {
                    // The username path needs a second lookup because the reminder goes to the
                    // address stored on the account, not to anything the user typed.
                    Account a = new AccountService().GetAccountByUsername(Username);

                    EmailService.SendPasswordReminderEmail(a.Email, Password);

                    return RedirectToAction(c => c.ForgotPasswordSuccess());
                }
            }

            // Reached when both lookups fail or both fields are blank; the message is the same
            // whichever input was wrong.
            ModelState.AddModelError("_FORM", "A problem occured.  Please try again or contact us directly to assist you.");

            return View();
        }

        public ActionResult Index()
        {
            // Sends the user to editing when WebContext holds an account, otherwise to the log-on
            // form.
            if (new WebContext().Account != null)
                return RedirectToAction(c => c.EditAccount());
            else
                return RedirectToAction(c => c.LogOn());
        }
        
        public ActionResult LogOn()
        {
            return View();
        }

        [MustBeLoggedIn]
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult EditAccount()
        {
            // No id is taken from the request; the record shown is whichever account WebContext
            // holds.
            Account a = new WebContext().Account;

            return View(a);
        }

        [MustBeLoggedIn]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult EditAccount(FormCollection formValues)
        {
            Account a = new WebContext().Account;

            // Only the listed properties are bound from the posted form, so Username, Password and
            // other fields keep their stored values. If binding fails, the partly updated object
            // is redisplayed without being saved.
            if (!TryUpdateModel(a, new[] { "FirstName", "LastName", "Email", "Zipcode", "HomePhone", "WorkPhone", "CellPhone", "Birthdate", "Website", "SecretQuestion", "SecretAnswer" }))
                return View(a);

            AccountRepository ar = new AccountRepository();
            ar.SaveAccount(a);
            // Writes the saved object back so that WebContext's Account matches what was
            // persisted.
            new WebContext().Account = a;

            // Success and failure both return the edit view; a successful save shows the edited
            // form rather than redirecting.
            return View(a);          
        }

        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult LogOn(string userName, string password, bool rememberMe, string returnUrl)
        {
            ViewData["userName"] = userName;
            ViewData["password"] = password;
            ViewData["rememberMe"] = rememberMe;
            ViewData["returnUrl"] = returnUrl;

            // Login alone decides success. On Error, each of its messages becomes a form-level
            // error and the form is shown again with the entered values.
            Status status = new AccountService().Login(userName, password, rememberMe);
            if (status.StatusType == Status.StatusTypes.Error)
            {
                foreach (string message in status.GetMessages())
                {
                    ModelState.AddModelError("_FORM", message);
                }
            }
            else
            {
                // A return URL is followed only when IsLocalUrl accepts it. When it is empty or
                // rejected, the user lands on Home/Index.
                if (!String.IsNullOrEmpty(returnUrl) && IsLocalUrl(returnUrl))
                {
                    return Redirect(returnUrl);
                }
                else
                {
                    return this.RedirectToAction<HomeController>(c => c.Index());
                }
            }            

            return View();
        }

        [MustBeLoggedIn]
        public ActionResult LogOff()
        {
            Status status = new AccountService().Logout();

            // After logging out, the user is redirected to the log-on form.
            return RedirectToAction(c=>c.LogOn());
        }

        public ActionResult VerifyEmailAccount(string ID)
        {
            Guid key;
            // A malformed ID fails TryParse and short-circuits, so KeyExists is only asked about
            // well-formed keys. For example, ID "abc" goes straight to the failure page.
            bool b = Guid.TryParse(ID, out key) && new AccountRepository().KeyExists(key);

            if (b)
            {
                // Marks the account holding this key as verified.
                new AccountRepository().VerifyEmail(key);
                return RedirectToAction(c => c.VerifyEmailAccountSuccess());
            }
            else
                return RedirectToAction(c => c.VerifyEmailAccountFailed());
        }

        public ActionResult VerifyEmailAccountSuccess()
        {
            return View();
        }

        public ActionResult VerifyEmailAccountFailed()
        {
            return View();
        }

        public ActionResult Register()
        {
            // Loads the newest terms for display. The POST action reads a posted termID and stores
            // it on the new account.
            Term currentTerms = TermsRepository.GetLatestTerms();

            ViewData["TermID"] = currentTerms.TermID;
            ViewData["Terms"] = currentTerms.Terms;
            return View();
        }

        /// <summary>
        /// Every check runs before any early exit, so each failing rule adds its own error and the
        /// user sees all of them at once. Nothing is saved unless ModelState is still valid after
        /// all the checks.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Register
        (
            string firstName,
            string lastName,
            string zipCode,
            string homePhone,
            string workPhone,
            string cellPhone,
            string userName,
            string email,
            string password,
            string confirmPassword,
            string secretQuestion,
            string secretAnswer,
            string termID,
            string terms,
            string agreeWithTerms,
            string captcha,
            string birthDate,
            string website
        )
        {
            // Echoes every field, so a failed attempt redisplays the form as it was typed.
            ViewData["firstName"] = firstName;
            ViewData["lastName"] = lastName;
            ViewData["zipCode"] = zipCode;
            ViewData["homePhone"] = homePhone;
            ViewData["workPhone"] = workPhone;
            ViewData["cellPhone"] = cellPhone;
            ViewData["userName"] = userName;
            ViewData["email"] = email;
            ViewData["password"] = password;
            ViewData["confirmPassword"] = confirmPassword;
            ViewData["secretQuestion"] = secretQuestion;
            ViewData["secretAnswer"] = secretAnswer;
            ViewData["termID"] = termID;
            ViewData["terms"] = terms;
            ViewData["agreeWithTerms"] = agreeWithTerms;
            ViewData["birthDate"] = birthDate;
            ViewData["website"] = website;

            // The typed text must equal the captcha text held by WebContext exactly, including
            // letter case.
            if (new WebContext().CaptchaImageText != captcha)
                    ModelState.AddModelError("_FORM", HelpMessageService.GetHelpMessageBodyByID(13));
            
            if (password != confirmPassword)
                ModelState.AddModelError("password", HelpMessageService.GetHelpMessageBodyByID(14));

            // The length limits come from ConfigurationService, and a null or empty password fails
            // this check too. Example: with a minimum of 6, "abc12" (5 characters) adds this
            // error.
            if (String.IsNullOrEmpty(password) || password.Length < ConfigurationService.GetMinimumPasswordLength() || password.Length > ConfigurationService.GetMaximumPasswordLength())
                ModelState.AddModelError("password", HelpMessageService.GetHelpMessageBodyByID(3));

            // Complexity is checked even when the length check has already failed, so both errors
            // can appear together.
            if (!ValidationService.ValidatePasswordComplexity(password))
                ModelState.AddModelError("password", HelpMessageService.GetHelpMessageBodyByID(4));

            DateTime birth;
            // The birth date is optional: a blank value passes, and text that does not parse adds
            // an error. The second parse with Convert.ToDateTime below runs only after this check
            // has passed.
            if (!String.IsNullOrEmpty(birthDate) && !DateTime.TryParse(birthDate, out birth))
                ModelState.AddModelError("birthDate", "Your birth date is not a date.");

            if (ModelState.IsValid)
            {
                Account a = new Account();
                a.Email = email;
                a.FirstName = firstName;
                a.LastName = lastName;
                a.Zipcode = zipCode;
                a.HomePhone = homePhone;
                a.CellPhone = cellPhone;
                a.WorkPhone = workPhone;
                a.SecretQuestion = secretQuestion;
                a.SecretAnswer = secretAnswer;
                a.Username = userName;
                a.Password = Cryptography.Encrypt(password, ConfigurationService.Salt);
                // Convert.ToInt32 turns a null termID into 0 and throws on text that is not
                // numeric.
                a.TermID = Convert.ToInt32(termID);
                a.CreateDate = System.DateTime.Now;
                a.UpdateDate = System.DateTime.Now;
                a.EmailVerified = false;
                a.Website = website;
                if (!String.IsNullOrEmpty(birthDate))
                    a.Birthdate = Convert.ToDateTime(birthDate);
                // The same key is stored on the account and sent in the registration email;
                // VerifyEmailAccount looks it up later.
                Guid verificationKey = Guid.NewGuid();
                a.VerificationKey = verificationKey;

                // Service failures come back in two forms: plain messages go under "_FORM", and
                // rule violations go under the property they name, so they appear beside that
                // field.
                Status status = new AccountService().SaveAccount(a);

                if (status.StatusType == Status.StatusTypes.Error)
                {
                    foreach (String message in status.GetMessages())
                    {
                        ModelState.AddModelError("_FORM", message);
                    }
                    foreach (RuleViolation v in status.GetRuleViolations())
                    {
                        ModelState.AddModelError(v.PropertyName, v.ErrorMessage);
                    }
                }
                else
                {
                    // The verification email is sent only after the save reports success.
                    EmailService.SendRegistrationEmail(a.Email, verificationKey);
                    return RedirectToAction(c => c.RegisterSuccess());
                }
            }

            return View();
        }

        public ActionResult RegisterSuccess()
        {
            return View();
        }        

        [MustBeLoggedIn]
        public ActionResult ChangePassword()
        {
            return View();
        }

        [AcceptVerbs(HttpVerbs.Post)]
        [MustBeLoggedIn]
        public ActionResult ChangePassword(string currentPassword, string newPassword, string confirmPassword)
        {
            try
            {
                // The service does all the checking on the current account and the three inputs. A
                // non-success status and a thrown exception produce the same form error.
                Status status = new AccountService().ChangePassword(new WebContext().Account, currentPassword, newPassword, confirmPassword);
                if (status.StatusType == Status.StatusTypes.Success)
                    return RedirectToAction(c => c.ChangePasswordSuccess());
                else
                    ModelState.AddModelError("_FORM", HelpMessageService.GetHelpMessageBodyByID(10));

            }
            catch
            {
                ModelState.AddModelError("_FORM", HelpMessageService.GetHelpMessageBodyByID(10));
            }
            return View();
        }

        public ActionResult ChangePasswordSuccess()
        {
            return View();
        }
        #endregion

        /// <summary>
        /// Accepts an absolute http or https URL only when its host matches the current request's
        /// host, ignoring case. A relative URL is accepted unless it starts with "//", "/\" or "\",
        /// which browsers can read as a host reference. Examples: "/Home/About" passes, "//host/x"
        /// fails, and an ftp URL fails.
        /// </summary>
        private bool IsLocalUrl(string url)
        {
            Uri absolute;
            if (!url.StartsWith("/") && Uri.TryCreate(url, UriKind.Absolute, out absolute))
            {
                return (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps)
                    && Request.Url != null
                    && String.Equals(absolute.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }
            return !url.StartsWith("//") && !url.StartsWith("/\\") && !url.StartsWith("\\");
        }
    }
}
