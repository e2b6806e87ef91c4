// Stand-in for Microsoft.Office.Interop.Word, the Word editor of an Outlook compose window: an in-memory
// document of paragraphs (each ends with '\r', the last one always stays), ranges that follow the edits made
// before or inside them as Word's do, hyperlinks kept as address and text, and bold, italic, indent and bullets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }

    public interface Application
    {
        Selection Selection { get; }
    }

    public interface Selection
    {
        Range Range { get; }
    }

    public interface Document
    {
        Application Application { get; }
        Range Content { get; }
        Range Range(ref object Start, ref object End);
    }

    public interface Range
    {
        int Start { get; }
        int End { get; }
        string Text { get; set; }
        int Bold { set; }
        Font Font { get; }
        ParagraphFormat ParagraphFormat { get; }
        ListFormat ListFormat { get; }
        Paragraphs Paragraphs { get; }
        Hyperlinks Hyperlinks { get; }
        void InsertBefore(string Text);
        void InsertParagraphAfter();
        int Delete(ref object Unit, ref object Count);
        void Collapse(ref object Direction);
    }

    public interface Paragraphs
    {
        Paragraph Add();
    }

    public interface Paragraph
    {
        Range Range { get; }
    }

    public interface Hyperlinks
    {
        Hyperlink Add(object Anchor, ref object Address, ref object SubAddress, ref object ScreenTip, ref object TextToDisplay, ref object Target);
    }

    public interface Hyperlink
    {
    }

    public interface ListFormat
    {
        void ApplyBulletDefault(ref object DefaultListBehavior);
    }

    public interface Font
    {
        int Italic { set; }
    }

    public interface ParagraphFormat
    {
        float LeftIndent { set; }
    }

    public class DocumentClass : Document
    {
        internal readonly StringBuilder Chars = new StringBuilder("\r");
        // One per character: Bold and Italic count for text, Indent and Bullet for paragraph marks.
        internal readonly List<Format> Formats = new List<Format> { new Format() };
        internal readonly List<RangeClass> Ranges = new List<RangeClass>();
        internal readonly List<HyperlinkClass> Links = new List<HyperlinkClass>();
        readonly ApplicationClass _application;

        public DocumentClass()
        {
            _application = new ApplicationClass(new RangeClass(this, 0, 0));
        }

        public Application Application => _application;

        public Range Content => new RangeClass(this, 0, Length);

        public Range Range(ref object Start, ref object End) => new RangeClass(this, Int(Start, 0), Int(End, Length));

        internal int Length => Chars.Length;

        internal static int Int(object value, int missing) => value == null || value is Missing ? missing : Convert.ToInt32(value);

        internal int MarkAt(int position)
        {
            position = Math.Max(0, Math.Min(position, Length - 1));
            while (Chars[position] != '\r') position++;
            return position;
        }

        internal int ParagraphStart(int position)
        {
            while (position > 0 && Chars[position - 1] != '\r') position--;
            return position;
        }

        internal IEnumerable<int> Marks(int start, int end)
        {
            int last = MarkAt(Math.Max(start, end - 1));
            for (int i = MarkAt(start); i <= last; i++)
            {
                if (Chars[i] == '\r') yield return i;
            }
        }

        // Inserts before the last paragraph mark at the latest; returns where the text went.
        internal int Insert(int position, string text)
        {
            text = (text ?? "").Replace("\r\n", "\r").Replace('\n', '\r');
            position = Math.Max(0, Math.Min(position, Length - 1));
            var character = position > 0 && Chars[position - 1] != '\r' ? Formats[position - 1] : new Format();
            var paragraph = Formats[MarkAt(position)];
            Chars.Insert(position, text);
            Formats.InsertRange(position, text.Select(c => new Format { Bold = character.Bold, Italic = character.Italic, Indent = paragraph.Indent, Bullet = paragraph.Bullet }));
            foreach (var range in Ranges)
            {
                range.Moved(position, text.Length);
            }
            return position;
        }

        // Deletes [start, end) but never the last paragraph mark; returns the number of characters removed.
        internal int Delete(int start, int end)
        {
            end = Math.Min(end, Length - 1);
            if (end <= start) return 0;
            Chars.Remove(start, end - start);
            Formats.RemoveRange(start, end - start);
            foreach (var range in Ranges)
            {
                range.Removed(start, end);
            }
            Links.RemoveAll(l => l.Anchor.Start == l.Anchor.End);
            return end - start;
        }
    }

    class Format
    {
        public bool Bold, Italic, Bullet;
        public float Indent;
    }

    class ApplicationClass : Application, Selection
    {
        readonly RangeClass _selection;

        public ApplicationClass(RangeClass selection)
        {
            _selection = selection;
        }

        public Selection Selection => this;

        /// <summary>
        /// The selection is the collapsed range made at the document's start, and only edits around
        /// it move it. Unlike Word's, no user action changes it.
        /// </summary>
        public Range Range => new RangeClass(_selection.Document, _selection.Start, _selection.End);
    }

    class RangeClass : Range, Font, ParagraphFormat, ListFormat, Paragraphs
    {
        internal readonly DocumentClass Document;
        int _start, _end;

        public RangeClass(DocumentClass document, int start, int end)
        {
            Document = document;
            _end = Math.Max(0, Math.Min(end, document.Length));
            _start = Math.Max(0, Math.Min(start, _end));
            document.Ranges.Add(this);
        }

        public int Start => _start;

        public int End => _end;

        // Text inserted at a range's start goes before it; text inserted inside it widens it.
        internal void Moved(int position, int length)
        {
            if (_start >= position) _start += length;
            if (_end > position) _end += length;
            _end = Math.Max(_end, _start);
        }

        internal void Removed(int start, int end)
        {
            Func<int, int> map = x => x >= end ? x - (end - start) : Math.Min(x, start);
            _start = map(_start);
            _end = map(_end);
        }

        public string Text
        {
            get { return Document.Chars.ToString(_start, _end - _start); }
            set
            {
                Document.Delete(_start, _end);
                int length = Document.Length;
                _start = Document.Insert(_start, value);
                _end = _start + Document.Length - length;
            }
        }

        public void InsertBefore(string Text)
        {
            _start = Document.Insert(_start, Text);
        }

        void InsertAfter(string Text)
        {
            int start = _start, length = Document.Length;
            int at = Document.Insert(_end, Text);
            _start = Math.Min(start, at);
            _end = Math.Max(_end, at + Document.Length - length);
        }

        public void InsertParagraphAfter() => InsertAfter("\r");

        // Deletes the range, or Count characters after a collapsed one.
        public int Delete(ref object Unit, ref object Count)
        {
            // Unit is ignored, so Count always counts characters going forward. Word measures
            // Count in the given Unit, such as words or paragraphs.
            int end = _start == _end ? _start + DocumentClass.Int(Count, 1) : _end;
            return Document.Delete(_start, end);
        }

        public void Collapse(ref object Direction)
        {
            if (DocumentClass.Int(Direction, (int)WdCollapseDirection.wdCollapseStart) == (int)WdCollapseDirection.wdCollapseEnd)
                _start = _end;
            else
                _end = _start;
        }

        public int Bold
        {
            // Any nonzero value sets bold here, so Word's wdToggle value does not toggle as it
            // does in Word.
            set { Each(f => f.Bold = value != 0); }
        }

        public Font Font => this;

        int Font.Italic
        {
            // As with Bold, every nonzero value sets italic, so wdToggle does not toggle.
            set { Each(f => f.Italic = value != 0); }
        }

        void Each(Action<Format> set)
        {
            for (int i = _start; i < _end; i++) set(Document.Formats[i]);
        }

        public ParagraphFormat ParagraphFormat => this;

        float ParagraphFormat.LeftIndent
        {
            set { foreach (int m in Document.Marks(_start, _end)) Document.Formats[m].Indent = value; }
        }

        public ListFormat ListFormat => this;

        // As in Word, bullets already on every paragraph of the range are taken off instead.
        void ListFormat.ApplyBulletDefault(ref object DefaultListBehavior)
        {
            // DefaultListBehavior is ignored in this stub.
            var marks = Document.Marks(_start, _end).ToList();
            bool bullet = !marks.All(m => Document.Formats[m].Bullet);
            foreach (int m in marks) Document.Formats[m].Bullet = bullet;
        }

        public Paragraphs Paragraphs => this;

        // As Word documents it: a paragraph mark goes at the range's end (before the last mark at the latest),
        // and the new paragraph is the one that mark ends.
        Paragraph Paragraphs.Add()
        {
            int at = Document.Insert(_end, "\r");
            return new ParagraphClass(new RangeClass(Document, at, at + 1));
        }

        /// <summary>
        /// Every call returns a new collection that is tied to no range, and it offers only Add.
        /// Word's Hyperlinks of a range hold the links inside that range.
        /// </summary>
        public Hyperlinks Hyperlinks => new HyperlinksClass();
    }

    // A paragraph follows its mark: it runs from the end of the paragraph before it through that mark.
    class ParagraphClass : Paragraph
    {
        readonly RangeClass _mark;

        public ParagraphClass(RangeClass mark)
        {
            _mark = mark;
        }

        public Range Range
        {
            get
            {
                var document = _mark.Document;
                int mark = document.MarkAt(_mark.Start);
                return new RangeClass(document, document.ParagraphStart(mark), mark + 1);
            }
        }
    }

    class HyperlinksClass : Hyperlinks
    {
        // The text to display replaces the anchor's text; a collapsed anchor without it shows the address.
        public Hyperlink Add(object Anchor, ref object Address, ref object SubAddress, ref object ScreenTip, ref object TextToDisplay, ref object Target)
        {
            // SubAddress, ScreenTip and Target are ignored here, though Word applies them to the
            // link it makes.
            var anchor = (RangeClass)Anchor;
            string address = Convert.ToString(Address);
            if (TextToDisplay is string)
                anchor.Text = (string)TextToDisplay;
            else if (anchor.Start == anchor.End)
                anchor.Text = address;
            var link = new HyperlinkClass(new RangeClass(anchor.Document, anchor.Start, anchor.End), address);
            anchor.Document.Links.Add(link);
            return link;
        }
    }

    class HyperlinkClass : Hyperlink
    {
        internal readonly RangeClass Anchor;
        internal readonly string Address;

        public HyperlinkClass(RangeClass anchor, string address)
        {
            Anchor = anchor;
            Address = address;
        }
    }
}
