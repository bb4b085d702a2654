using System;
using RanchBuddy.Core.DataAccess.Impl;
using RanchBuddy.Core.Domain;

namespace RanchBuddy.Core.Services.Impl
{
    /// <summary>
    /// The help messages of the site's database.
    /// </summary>
    public static class HelpMessageService
    {
        /// <summary>
        /// The help message with this ID, or null when there is none.
        /// </summary>
        public static HelpMessage GetHelpMessageByID(int helpMessageID)
        {
            return new HelpMessageRepository().GetHelpMessageByID(helpMessageID);
        }

        /// <summary>
        /// The text of the help message with this ID, or null when there is none.
        /// </summary>
        public static string GetHelpMessageBodyByID(int helpMessageID)
        {
            HelpMessage message = GetHelpMessageByID(helpMessageID);
            return message == null ? null : message.Body;
        }
    }
}
