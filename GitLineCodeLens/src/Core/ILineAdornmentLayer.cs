using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ITextViewLine = Microsoft.VisualStudio.Text.Formatting.ITextViewLine;

namespace GitLineCodeLens.Core
{
    /// <summary>
    /// Bit flags; values combine, e.g. Clear | LineNumber is 0b1001.
    /// </summary>
    [Flags]
    internal enum LineActions
    {
        Clear = 0b0001,
        Update = 0b0100,
        LineNumber = 0b1000
    }

    internal interface ILineAdornmentLayer : IDisposable
    {
        event EventHandler LayoutUpdated;

        IEnumerable<IAdornmentLayerElement> Elements { get; }

        /// <summary>
        /// Returns the right edges of the adornments on the given line, the line above and the
        /// line below.
        /// </summary>
        (double lineRight, double prevLineRight, double nextLineRight) GetLayerRights(int lineNumber);
    }
}
