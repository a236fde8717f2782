/*
 * Declares the options dialog page that edits a GeneralOptions copy.
 */
using Microsoft.VisualStudio.Shell;

namespace GitLineCodeLens.Options
{
    internal class DialogPageProvider
    {
        public class General : BaseOptionPage<GeneralOptions> { }

    }

}
