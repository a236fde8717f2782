/*
 * Registers, for interactive text views, an adornment layer ordered among the editor layers and a
 * listener that attaches a LineCodeLensAdornment to each accepted view. Before attaching, it
 * stores the imported differencing selector service in the view's properties.
 */
using System.ComponentModel.Composition;
using GitLineCodeLens.Extensions;
using Microsoft.VisualStudio.Text.Differencing;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace GitLineCodeLens
{
    [Export(typeof(IWpfTextViewCreationListener))]
    [ContentType("text")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    internal sealed class LineCodeLensAdornmentTextViewCreationListener : IWpfTextViewCreationListener
    {
        [Export(typeof(AdornmentLayerDefinition))]
        [Name("CodeLensAdornment")]
        [Order(After = "SelectionAndProvisionHighlight",
            Before = PredefinedAdornmentLayers.Text)]
        [Order(After = "DifferenceChanges",
            Before = "SelectionAndProvisionHighlight")]
        private AdornmentLayerDefinition editorAdornmentLayer;

        [Import] private ITextDifferencingSelectorService textDifferencingSelectorService;

        public void TextViewCreated(IWpfTextView textView)
        {
            if (!textView.Roles.HasRole()) return;
            var key = typeof(ITextDifferencingSelectorService);
            // PropertyCollection.AddProperty throws on a duplicate key, so the service is added
            // only when absent.
            if (!textView.Properties.ContainsProperty(key))
                textView.Properties.AddProperty(key, textDifferencingSelectorService);
            // The instance is not stored; it stays reachable through the view events it subscribes
            // to.
            new LineCodeLensAdornment(textView);
        }
    }
}
