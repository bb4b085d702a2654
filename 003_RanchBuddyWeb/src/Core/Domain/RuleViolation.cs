using System;

namespace RanchBuddy.Core.Domain
{
    /// <summary>
    /// A rule that a field's value breaks, with the message to show beside the field.
    /// </summary>
    public class RuleViolation
    {
        public RuleViolation(string propertyName, string errorMessage)
        {
            PropertyName = propertyName;
            ErrorMessage = errorMessage;
        }

        public string PropertyName { get; private set; }
        public string ErrorMessage { get; private set; }
    }
}
