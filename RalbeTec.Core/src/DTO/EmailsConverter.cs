using FileHelpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalbeTec.Core.DTO
{
    /// <summary>
    /// Reads and writes a list of emails as one CSV column, e.g. "a@x.com,*@y.com".
    /// </summary>
    public class EmailsConverter : ConverterBase
    {
        public override object StringToField(string from)
        {
            return (from ?? "").Split(new[] { ",", ";", "\r\n", " " }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToList();
        }

        public override string FieldToString(object from)
        {
            return string.Join(",", (List<string>)from ?? new List<string>());
        }
    }
}
