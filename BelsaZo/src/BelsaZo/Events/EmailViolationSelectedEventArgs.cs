/*
 * Event arguments that each carry one selected model item to handlers.
 */
using System;

namespace BelsaZo.Events
{
    public class EmailViolationSelected : EventArgs
    {
        public Models.EmailSenderRuleViolation Item { get; set; }
    }

    public class FileDetectionSelected : EventArgs
    {
        public Models.FileDetectionViolationGroups Item { get; set; }
    }
}
