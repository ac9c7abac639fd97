// The app's control library (ViewerControlLibrary): CustomRichTextBox, written from its callers.
// The multi-line text field (feedback comment); ActualText is its plain text.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ViewerControlLibrary
{
    public class CustomRichTextBox : RichTextBox
    {
        public CustomRichTextBox()
        {
            MinHeight = 60;
            AcceptsReturn = true;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Padding = new Thickness(2);
        }

        /// <summary>The plain text of the document, without the paragraph break a FlowDocument always ends with.</summary>
        public string ActualText
        {
            get
            {
                string text = new TextRange(Document.ContentStart, Document.ContentEnd).Text;
                return text.EndsWith("\r\n") ? text.Substring(0, text.Length - 2) : text;
            }
        }
    }
}
