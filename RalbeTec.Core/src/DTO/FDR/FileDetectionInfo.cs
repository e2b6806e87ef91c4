/*
 * Record type for file-attachment rules. FileHelpers reads and writes it as CSV, taking the column
 * order from the order of the members, and Newtonsoft stores it as JSON. FieldHidden members stay
 * out of the CSV, and LineNumber also stays out of the JSON. CreatedAt is ignored by equality as
 * well, and text fields compare without case, so importers can use Equals to find the existing
 * rule that a CSV line refers to.
 */
using FileHelpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RalbeTec.Core.DTO.FDR
{
    /// <summary>
    /// A file-attachment rule: file names by prefix and suffix (and folder), and the recipients
    /// they may go to. A CSV line is Id,Prefix,Suffix,Directory,PrefixOp,SuffixOp,To,Cc,Bcc,"Emails".
    /// Two rules are equal when everything but Id, Emails and LineNumber matches.
    /// </summary>
    [DelimitedRecord(",")]
    [IgnoreEmptyLines]
    public class FileDetectionInfo
    {
        /// <summary>
        /// An empty Id column is read as 0.
        /// </summary>
        [FieldNullValue(typeof(int), "0")]
        public int Id { get; set; }

        public string Prefix { get; set; } = "";

        public string Suffix { get; set; } = "";

        public string Directory { get; set; } = "";

        public RuleOperator PrefixOp { get; set; }

        public RuleOperator SuffixOp { get; set; }

        public bool To { get; set; }

        public bool Cc { get; set; }

        public bool Bcc { get; set; }

        /// <summary>
        /// The column may be quoted so that a comma-separated address list fits in one field;
        /// EmailsConverter turns that text into the list and back.
        /// </summary>
        [FieldQuoted('"', QuoteMode.OptionalForBoth)]
        [FieldConverter(typeof(EmailsConverter))]
        public List<string> Emails { get; set; } = new List<string>();

        [FieldHidden]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Set by the importer to the CSV line the record came from.
        /// </summary>
        [FieldHidden]
        [JsonIgnore]
        public int LineNumber { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as FileDetectionInfo;
            return other != null && string.Equals(other.Prefix ?? "", Prefix ?? "", StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(other.Suffix ?? "", Suffix ?? "", StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(other.Directory ?? "", Directory ?? "", StringComparison.InvariantCultureIgnoreCase)
                && other.PrefixOp == PrefixOp && other.SuffixOp == SuffixOp && other.To == To && other.Cc == Cc && other.Bcc == Bcc;
        }

        /// <summary>
        /// The hash is built from the same lower-cased fields that Equals compares, so equal rules
        /// hash alike. The "/" separators keep prefix "ab" with suffix "c" apart from prefix "a"
        /// with suffix "bc".
        /// </summary>
        public override int GetHashCode()
        {
            return ((Prefix ?? "").ToLowerInvariant() + "/" + (Suffix ?? "").ToLowerInvariant() + "/" + (Directory ?? "").ToLowerInvariant() + PrefixOp + SuffixOp + To + Cc + Bcc).GetHashCode();
        }

        public override string ToString()
        {
            return $"Id: {Id}, Prefix: {Prefix}, Suffix: {Suffix}, Directory: {Directory}, PrefixOp: {PrefixOp}, SuffixOp: {SuffixOp}, To: {To}, Cc: {Cc}, Bcc: {Bcc}, Emails: {string.Join(",", Emails ?? new List<string>())}";
        }
    }
}
