/*
 * Holds one file attachment rule for the settings views, and FDRViewModel copies its plain
 * properties to and from FileDetectionInfo. The prefix and suffix each carry their own
 * RuleOperator, and the rule is limited to a directory. ToInspect turns the rule into a readable
 * sentence.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using RalbeTec.Core.DTO.FDR;

namespace BelsaZo.Models
{
    /// <summary>
    /// A file attachment rule as the views show and edit it; Emails are comma-joined. Setting
    /// IsSelected always raises OnSelectionChanged.
    /// </summary>
    public class FileDetectionRuleModel : ViewModelBase
    {
        private bool _isSelected;

        public event EventHandler OnSelectionChanged;

        public int Id { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public RuleOperator PrefixOp { get; set; }
        public RuleOperator SuffixOp { get; set; }
        public string Directory { get; set; }
        public bool To { get; set; }
        public bool CC { get; set; }
        public bool BCC { get; set; }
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
            if (CC) fields.Add("Cc");
            if (BCC) fields.Add("Bcc");
            // PrefixOp and SuffixOp print by their enum names. The CC and BCC flags print as "Cc"
            // and "Bcc", always in the order To, Cc, Bcc. With none checked, the text ends in
            // "()".
            return $"Files with prefix '{Prefix}' {PrefixOp} suffix '{Suffix}' {SuffixOp} in '{Directory}' may be sent only to {Emails} ({string.Join(", ", fields)})";
        }
    }
}
