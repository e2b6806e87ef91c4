/*
 * Holds one email sender rule for the settings views, and the rule manager copies its plain
 * properties to and from the server rule type. ToInspect builds a readable sentence from the
 * account, the option, the address list and the checked recipient fields.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using RalbeTec.Core.DTO.ESR;

namespace BelsaZo.Models
{
    /// <summary>
    /// An email sender rule as the views show and edit it; Emails are comma-joined. Setting
    /// IsSelected always raises OnSelectionChanged.
    /// </summary>
    public class EmailSenderRuleModel : ViewModelBase
    {
        private bool _isSelected;

        public event EventHandler OnSelectionChanged;

        public int Id { get; set; }
        public string AccountEmail { get; set; }
        public RecipientOption Option { get; set; }
        public bool To { get; set; }
        public bool Cc { get; set; }
        public bool Bcc { get; set; }
        public DateTime? CreatedAt { get; set; }
        public string Emails { get; set; }
        public string Inspect { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                OnSelectionChanged?.Invoke(this, new EventArgs());
            }
        }

        public string ToInspect()
        {
            var fields = new List<string>();
            if (To) fields.Add("To");
            if (Cc) fields.Add("Cc");
            if (Bcc) fields.Add("Bcc");
            // Any Option other than Always reads as a block. For example, Always with account A,
            // Emails "B" and To and Cc checked gives "Mail from A may be sent only to B (To, Cc)".
            var verb = Option == RecipientOption.Always ? "may be sent only to" : "must not be sent to";
            // With no recipient field checked, the text ends in empty parentheses, "()".
            return $"Mail from {AccountEmail} {verb} {Emails} ({string.Join(", ", fields)})";
        }
    }
}
