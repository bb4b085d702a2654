/*
 * Serves the public site pages: home, about, contact, legal pages, a zip code prompt and help
 * text. Most actions only return their view. The POST actions either store a zip code in
 * WebContext and redirect, or pass the contact form to EmailService. Help chooses a partial or
 * full view and loads a message by ID.
 */
using System;
using System.Web;
using System.Web.Mvc;

using RanchBuddy.Core.Services.Impl;
using RanchBuddy.Core.Domain;

namespace RanchBuddy.Web.Controllers
{
    [HandleError]
    public class HomeController : Controller
    {
        public ActionResult WhatIsYourZipCode(string url)
        {
            ViewData["url"] = url;
            return View();
        }

        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult WhatIsYourZipCode(string Zipcode, string url)
        {
            // Accepts any non-empty five-character code, without checking for digits.
            // Response.Redirect ends the response, so the View below is returned only when the
            // code is rejected.
            if (!String.IsNullOrEmpty(Zipcode) && Zipcode.Length == 5)
            {
                new WebContext().Zipcode = Zipcode;
                Response.Redirect(ConfigurationService.GetRoot() + url);
            }
            return View();
        }

        public ActionResult Index()
        {
            ViewData["Message"] = "Welcome to ASP.NET MVC!";

            return View();
        }

        public ActionResult About()
        {
            return View();
        }

        public ActionResult ContactUs()
        {
            return View();
        }

        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult ContactUs(string Email, string FirstName, string LastName, string Phone, string Subject, string Body)
        {
            // The fields go straight to EmailService, and the user is then redirected by action
            // name to ContactUsSuccess.
            EmailService.SendContactUsEmail(Email, Subject, FirstName, LastName, Body, Phone);

            return RedirectToAction("ContactUsSuccess");
        }

        public ActionResult ContactUsSuccess()
        {
            return View();
        }

        public ActionResult MemberAgreement()
        {
            return View();
        }

        public ActionResult PrivacyPolicy()
        {
            return View();
        }

        /// <summary>
        /// When partial is true, a positive HelpID fills ViewData with the message, or with
        /// fallback text and ID 0 when no message is found. ViewData itself is passed as the model.
        /// The full Help view gets no message data. Example: partial=true with HelpID=0 renders
        /// _Help with empty message data.
        /// </summary>
        public ActionResult Help(bool partial, int HelpID)
        {
            if (partial)
            {
                if (HelpID > 0)
                {
                    HelpMessage hm = HelpMessageService.GetHelpMessageByID(HelpID);
                    if (hm != null)
                    {
                        ViewData["HelpMessageID"] = hm.HelpMessageID;
                        ViewData["HelpMessage"] = hm.Body;
                    }
                    else
                    {
                        ViewData["HelpMessageID"] = 0;
                        ViewData["HelpMessage"] = "There was an error loading the requested help message!";
                    }
                }

                return View("_Help", ViewData);
            }
            else
                return View("Help", ViewData);
        }

    }
}
