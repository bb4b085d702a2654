using System;

namespace RanchBuddy.Core.Domain
{
    /// <summary>
    /// A help text of the site, shown in the help dialogs and in form errors (table HelpMessages).
    /// </summary>
    public class HelpMessage
    {
        public int HelpMessageID { get; set; }
        public string Body { get; set; }
    }
}
