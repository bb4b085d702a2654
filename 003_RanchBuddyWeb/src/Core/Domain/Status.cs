using System;
using System.Collections.Generic;

namespace RanchBuddy.Core.Domain
{
    /// <summary>
    /// The outcome of a service call: Success, or Error with the messages for the whole form and the
    /// rule violations of single fields.
    /// </summary>
    public class Status
    {
        public enum StatusTypes
        {
            Success,
            Error
        }

        private readonly List<string> messages = new List<string>();
        private readonly List<RuleViolation> ruleViolations = new List<RuleViolation>();

        public Status(StatusTypes statusType, params string[] messages)
        {
            StatusType = statusType;
            this.messages.AddRange(messages);
        }

        /// <summary>
        /// An Error status that holds these rule violations.
        /// </summary>
        public Status(List<RuleViolation> ruleViolations)
            : this(StatusTypes.Error)
        {
            this.ruleViolations.AddRange(ruleViolations);
        }

        public StatusTypes StatusType { get; private set; }

        public List<string> GetMessages()
        {
            return messages;
        }

        public List<RuleViolation> GetRuleViolations()
        {
            return ruleViolations;
        }
    }
}
