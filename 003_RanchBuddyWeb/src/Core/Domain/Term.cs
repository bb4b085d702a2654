using System;

namespace RanchBuddy.Core.Domain
{
    /// <summary>
    /// A version of the member agreement that members accept when they register (table Terms).
    /// </summary>
    public class Term
    {
        public int TermID { get; set; }
        public string Terms { get; set; }
    }
}
