/*
 * Reads the editor's line-spacing option and falls back to a factor of 1 when the option is not
 * defined.
 */
using CalreTia.Git.Core;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace GitLineCodeLens.Extensions
{
    internal static class TextViewOptionsExtension
    {
        public static double GetLineSpacing(this IEditorOptions options)
        {
            // Passing false for localScopeOnly lets the check find the option in parent option
            // scopes as well.
            if (options.IsOptionDefined(DefaultTextViewOptions.LineSpacingOptionId, false))
                return options.GetOptionValue(DefaultTextViewOptions.LineSpacingOptionId);

            return 1;
        }
    }
}
