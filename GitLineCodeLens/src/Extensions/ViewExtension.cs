/*
 * Extension methods on the editor view that locate the snapshot line holding the selection's
 * active point and return rectangles for it in view coordinates, plus a lookup of the
 * ITextDocument behind the view's buffer. Rectangle helpers return an empty Rect when the line is
 * not among the view's formatted lines.
 */
using System.Reflection;
using System.Windows;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.TextManager.Interop;


namespace GitLineCodeLens.Extensions
{
    internal static class ViewExtension
    {
  

        /// <summary>
        /// 当选中文字时判断选中的这一行是否可见
        /// </summary>
        public static bool AreSelectionInViewport(this ITextView view)
        {
            // Looks up the view line holding the start of the active point's snapshot line; it
            // counts as in the viewport when fully or partly visible, and any exception or missing
            // view line gives false.
            try
            {
                var activePoint = view.Selection.ActivePoint.Position;
                var textSnapshotLine = view.TextSnapshot.GetLineFromPosition(activePoint);
                var line = view.GetTextViewLineContainingBufferPosition(textSnapshotLine.Start);
                if (line is null)
                {
                    return false;
                }
                return line.VisibilityState == VisibilityState.FullyVisible || line.VisibilityState == VisibilityState.PartiallyVisible;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 选中文字时 返回这一行结尾的矩形
        /// </summary>
        public static Rect GetSelectionLineEndBounds(this IWpfTextView view)
        {
            // Starts from the end bounds of the active point's line; when the caret sits in
            // virtual space past the line end the width grows by that many column widths, e.g. 4
            // virtual spaces at 7.0 px add 28.
            var activePoint = view.Selection.ActivePoint.Position;
            var textSnapshotLine = view.TextSnapshot.GetLineFromPosition(activePoint);
            var rect = GetLineEndBounds(view, textSnapshotLine);
            if (view.Selection.ActivePoint.IsInVirtualSpace)
            {
                if (view.Selection.ActivePoint.VirtualSpaces > 0)
                {
                    var edge = view.Selection.ActivePoint.VirtualSpaces * view.FormattedLineSource.ColumnWidth;
                    rect.Width += edge;
                }
            }
            return rect;
        }

        /// <summary>
        /// lineNumber is a zero-based line number in the view's current snapshot;
        /// GetLineFromLineNumber throws for a number outside it.
        /// </summary>
        public static Rect GetLineEndBounds(this IWpfTextView view, int lineNumber)
        {
            var textSnapshotLine = view.TextSnapshot.GetLineFromLineNumber(lineNumber);
            return GetLineEndBounds(view, textSnapshotLine);
        }

        /// <summary>
        /// Uses the line-marker geometry of the whole line including its line break, so the
        /// rectangle covers every view line of a wrapped line; it is an empty Rect when no geometry
        /// is available, then widened for virtual space the same way as above.
        /// </summary>
        public static Rect GetSelectionLineBounds(this IWpfTextView view)
        {
            var activePoint = view.Selection.ActivePoint.Position;
            var textSnapshotLine = view.TextSnapshot.GetLineFromPosition(activePoint);
            var geometry = view.TextViewLines.GetLineMarkerGeometry(textSnapshotLine.ExtentIncludingLineBreak);
            var rect = new Rect();
            if (geometry != null)
            {
                rect = geometry.Bounds;
            }
            if (view.Selection.ActivePoint.IsInVirtualSpace)
            {
                if (view.Selection.ActivePoint.VirtualSpaces > 0)
                {
                    var edge = view.Selection.ActivePoint.VirtualSpaces * view.FormattedLineSource.ColumnWidth;
                    rect.Width += edge;
                }
            }

            return rect;
        }

        /// <summary>
        /// Finds the view line holding the end of the snapshot line, which for a wrapped line is
        /// its last view line, and spans from that view line's left edge to its text right at the
        /// text top, with the view's line height.
        /// </summary>
        private static Rect GetLineEndBounds(IWpfTextView view, ITextSnapshotLine line)
        {
            var textViewLine = view.TextViewLines.GetTextViewLineContainingBufferPosition(line.End);
            Rect bounds = new Rect();
            if (textViewLine is null)
            {
                return bounds;
            }
            bounds.X = textViewLine.Left;
            bounds.Y = textViewLine.TextTop;
            bounds.Width = textViewLine.TextRight - textViewLine.Left;
            bounds.Height = view.LineHeight;
            return bounds;
        }

        /// <summary>
        /// Checks the buffer's property bag for an ITextDocument first; otherwise reads a public
        /// TextDocument property from the runtime type of the IVsTextBuffer by reflection. Null is
        /// returned when neither is present or the value is not an ITextDocument.
        /// </summary>
        public static ITextDocument GetTextDocument(this IWpfTextView view)
        {
            if (view.TextBuffer.Properties.TryGetProperty(typeof(ITextDocument), out ITextDocument document))
            {
                return document;
            }
            if (view.TextBuffer.Properties.TryGetProperty(typeof(IVsTextBuffer), out IVsTextBuffer vsBuffer))
            {
                PropertyInfo propertyInfo = vsBuffer.GetType().GetProperty("TextDocument");
                if (propertyInfo != null)
                {
                    return propertyInfo.GetValue(vsBuffer) as ITextDocument;
                }
            }
            return null;
        }
    }
}
