/*
 * A RichTextBox whose Document is rebuilt each time Source changes. The constructor makes it
 * read-only and drops the tab stop, border and background, so the converted text reads as part of
 * the surrounding page rather than as an input box.
 */
using DalnoDex.Common.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// Read-only text box that shows an HTML fragment (e.g. text with &lt;br/&gt;) as a flow
    /// document, converted through XamlUtil like the exam statements.
    /// </summary>
    public class HtmlTextBox : RichTextBox
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(nameof(Source), typeof(string), typeof(HtmlTextBox),
                new PropertyMetadata(null, OnSourceChanged));

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public HtmlTextBox()
        {
            IsReadOnly = true;
            IsTabStop = false;
            BorderThickness = new Thickness(0);
            Background = System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// A null or empty Source gives a fresh empty FlowDocument without parsing. Any other value
        /// must convert to XAML whose root is a FlowDocument, or the cast throws.
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var html = e.NewValue as string;
            ((HtmlTextBox)d).Document = string.IsNullOrEmpty(html)
                ? new FlowDocument()
                : (FlowDocument)XamlReader.Parse(XamlUtil.ConvertFromHTML(html, true));
        }
    }
}
