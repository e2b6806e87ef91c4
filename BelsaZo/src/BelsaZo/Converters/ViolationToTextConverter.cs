/*
 * Builds a one-line summary of a violation group, listing its distinct rule ids and distinct
 * recipient strings in the order they first appear.
 */
using BelsaZo.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace BelsaZo.Converters
{
    public class ViolationToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value has to be a FileDetectionViolationGroups; a non-null value of any other
            // type makes the cast throw.
            FileDetectionViolationGroups vGroup = (FileDetectionViolationGroups)value;

            List<int> ruleIds = new List<int>();
            List<string> recipients = new List<string>();
            foreach (FileDetectionViolation v in vGroup.Violations)
            {
                if (!ruleIds.Contains(v.Id))
                {
                    ruleIds.Add(v.Id);
                }

                // Recipients are compared as whole strings, so "a,b" and "a" count as separate
                // entries.
                if (!recipients.Contains(v.Recipients))
                {
                    recipients.Add(v.Recipients);
                }
            }
            // Violations (3, "a"), (3, "b"), (5, "a") give "Violating Rule ID(s): 3, 5, sending to
            // a,b": ids are joined by comma and space, recipients by a bare comma.
            return $"Violating Rule ID(s): {String.Join(", ", ruleIds)}, sending to {String.Join(",", recipients)}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
