using System;
using System.Linq;
using RanchBuddy.Core.Domain;

namespace RanchBuddy.Core.DataAccess.Impl
{
    /// <summary>
    /// Reads the table Terms, the versions of the member agreement.
    /// </summary>
    public static class TermsRepository
    {
        /// <summary>
        /// The newest version (the highest TermID).
        /// </summary>
        public static Term GetLatestTerms()
        {
            return Database.Query("SELECT TermID, Terms FROM Terms ORDER BY TermID DESC LIMIT 1",
                r => new Term { TermID = Convert.ToInt32(r[0]), Terms = (string)r[1] }).FirstOrDefault();
        }
    }
}
