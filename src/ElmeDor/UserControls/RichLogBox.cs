/*
 * A scrolling log view that wraps text in a single TextBlock inside a ScrollViewer. Each
 * AppendText call adds a run, coloured only when a brush is given, plus a line break unless
 * newLine is false. It then moves the view to the bottom so the newest text stays visible. Clear
 * removes every inline at once.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;

namespace ElmeDor.UserControls
{
    public class RichLogBox : UserControl
    {
        private readonly TextBlock _textBlock;
        private readonly ScrollViewer _scrollViewer;

        public RichLogBox()
        {
            _textBlock = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };

            _scrollViewer = new ScrollViewer
            {
                Content = _textBlock,
            };

            Content = _scrollViewer;
        }

        public void AppendText(string text, IBrush color = null, bool newLine = true)
        {
            var run = new Run(text);
            if (color != null) run.Foreground = color;

            _textBlock.Inlines.Add(run);
            if (newLine) _textBlock.Inlines.Add(new LineBreak());

            // A Y offset of double.MaxValue scrolls as far down as the viewer allows. The current
            // X offset is passed back unchanged, so horizontal position is kept.
            _scrollViewer.Offset = new Vector(_scrollViewer.Offset.X, double.MaxValue);
        }

        public void Clear()
        {
            _textBlock.Inlines.Clear();
        }

        public void ScrollToEnd()
        {
            _scrollViewer.Offset = new Vector(_scrollViewer.Offset.X, double.MaxValue);
        }
    }
}
