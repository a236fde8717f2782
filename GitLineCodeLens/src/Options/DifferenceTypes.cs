/*
 * Declares two diff granularities, word and character, with explicit integer values.
 */
using GitLineCodeLens.Models;
using Microsoft.VisualStudio.Shell;
using GitLineCodeLens.Themes;

namespace GitLineCodeLens.Options
{
    public enum DifferenceTypes : int
    {
        Word = 2,
        Character = 4
    }
}
