/*
 * Loads a single HelpMessage by its ID through Database.Query.
 */
using System;
using System.Linq;
using RanchBuddy.Core.Domain;

namespace RanchBuddy.Core.DataAccess.Impl
{
    /// <summary>
    /// Reads the table HelpMessages.
    /// </summary>
    public class HelpMessageRepository
    {
        public HelpMessage GetHelpMessageByID(int helpMessageID)
        {
            // r[0] and r[1] follow the order of the SELECT list; FirstOrDefault gives null when no
            // row has this ID.
            return Database.Query("SELECT HelpMessageID, Body FROM HelpMessages WHERE HelpMessageID = @p0",
                r => new HelpMessage { HelpMessageID = Convert.ToInt32(r[0]), Body = (string)r[1] },
                helpMessageID).FirstOrDefault();
        }
    }
}
