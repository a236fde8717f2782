/*
 * A MEF export that makes the editor create a BottomMargin for interactive views with the "text"
 * content type, placed in the bottom-right corner container ahead of "RowMargin".
 */
using System.ComponentModel.Composition;
using GitLineCodeLens.Extensions;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace GitLineCodeLens
{
    [Export(typeof(IWpfTextViewMarginProvider))]
    [Name(BottomMargin.MarginName)]
    [Order(Before = "RowMargin")]
    [MarginContainer(PredefinedMarginNames.BottomRightCorner)]
    [ContentType("text")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    internal class BottomMarginFactory : IWpfTextViewMarginProvider
    {
        public IWpfTextViewMargin? CreateMargin(IWpfTextViewHost wpfTextViewHost, IWpfTextViewMargin? marginContainer)
        {

            // When HasRole returns false for the view's roles, null is returned and no margin is
            // created for that view.
            if (!wpfTextViewHost.TextView.Roles.HasRole()) return null;
            return new BottomMargin(wpfTextViewHost.TextView, marginContainer);
        }
    }
}
