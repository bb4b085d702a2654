using System;

namespace RanchBuddy.Core.Domain
{
    /// <summary>
    /// A member's account. WebContext.Account holds the signed-in one; the menus only ask whether
    /// there is one.
    /// </summary>
    public class Account
    {
    }
}
