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

        /// <summary>
        /// Returns left, middle and right horizontal positions for the given line.
        /// </summary>
        IEnumerable<IAdornmentLayerElement> Elements { get; }

        (double left, double middle, double right) GetLayerRight3(int lineNumber);
    }
}
