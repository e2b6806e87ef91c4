using FileHelpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RalbeTec.Core.DTO.ESR
{
    /// <summary>
    /// Which recipients a sender account may (Always) or may not (Never) mail. A CSV line is
    /// Id,AccountEmail,"Emails",Option,To,Cc,Bcc. Two rules are equal when everything but Id,
    /// Emails and LineNumber matches, so an import finds the existing rule it changes.
    /// </summary>
    [DelimitedRecord(",")]
    [IgnoreEmptyLines]
    public class EmailSenderRule
    {
        [FieldNullValue(typeof(int), "0")]
        public int Id { get; set; }

        public string AccountEmail { get; set; } = "";

        [FieldQuoted('"', QuoteMode.OptionalForBoth)]
        [FieldConverter(typeof(EmailsConverter))]
        public List<string> Emails { get; set; } = new List<string>();

        public RecipientOption Option { get; set; }

        public bool To { get; set; }

        public bool Cc { get; set; }

        public bool Bcc { get; set; }

        [FieldHidden]
        public DateTime? CreatedAt { get; set; }

        [FieldHidden]
        [JsonIgnore]
        public int LineNumber { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as EmailSenderRule;
            return other != null && string.Equals(other.AccountEmail ?? "", AccountEmail ?? "", StringComparison.InvariantCultureIgnoreCase)
                && other.Option == Option && other.To == To && other.Cc == Cc && other.Bcc == Bcc;
        }

        public override int GetHashCode()
        {
            return ((AccountEmail ?? "").ToLowerInvariant() + Option + To + Cc + Bcc).GetHashCode();
        }

        public override string ToString()
        {
            return $"Id: {Id}, Account: {AccountEmail}, Emails: {string.Join(",", Emails ?? new List<string>())}, Option: {Option}, To: {To}, Cc: {Cc}, Bcc: {Bcc}";
        }
    }
}
