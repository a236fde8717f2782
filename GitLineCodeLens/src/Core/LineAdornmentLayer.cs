/*
 * Combines three of the editor view's own adornment layers, looked up by name, into one source of
 * adornments. The constructor subscribes to each layer's LayoutUpdated when the layer is a WPF
 * Canvas and re-raises it through this class's LayoutUpdated, only when that layer has elements
 * and is visible. Elements lists the adornments of all three layers in a fixed order, and
 * GetLayerRights uses them to find how far right existing text-relative adornments reach on a line
 * and its two neighbours. Dispose undoes the subscriptions and drops all listeners, so it should
 * be called when the view goes away.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GitLineCodeLens.Extensions;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;


namespace GitLineCodeLens.Core
{
    internal class LineAdornmentLayer : ILineAdornmentLayer, IDisposable
    {
        /// <summary>
        /// Each of these layer fields stays null when the view has no layer by that name.
        /// </summary>
        private readonly IAdornmentLayer _debuggerInlineVariablesAdornmentLayer;
        private readonly IAdornmentLayer _pinnableTipsLayer;
        private readonly IAdornmentLayer _suggestionServiceEndOfLineAdornmentLayer;
        private readonly IWpfTextView _view;

        /// <inheritdoc />
        public IEnumerable<IAdornmentLayerElement> Elements
        {
            // Enumerated lazily, so every enumeration reads the layers' current contents.
            get
            {
                return this.GetElements();
            }
        }

        /// <inheritdoc />
        public event EventHandler LayoutUpdated;

        /// <summary>
        /// Any exception from the lookup, such as an unknown layer name, is turned into null, so a
        /// missing layer is simply left out of every later step.
        /// </summary>
        private IAdornmentLayer GetAdornmentLayer(string name)
        {
            try
            {
                return this._view.GetAdornmentLayer(name);
            }
            catch
            {
                return null;
            }
        }

        
        /// <inheritdoc />
        public void Dispose()
        {
            // Removes exactly the handlers the constructor attached, under the same Canvas checks,
            // so the view's layers no longer keep this object alive.
            if (this._pinnableTipsLayer is Canvas canvas1)
                canvas1.LayoutUpdated -= PinnableTipsLayoutUpdated;
            if (this._suggestionServiceEndOfLineAdornmentLayer is Canvas canvas2)
                canvas2.LayoutUpdated -= SuggestionServiceEndOfLineLayoutUpdated;
            if (this._debuggerInlineVariablesAdornmentLayer is Canvas canvas3)
                canvas3.LayoutUpdated -= DebuggerInlineVariablesLayoutUpdated;
            // Clearing the event drops every subscriber at once.
            this.LayoutUpdated = null;
        }

        /// <summary>
        /// Only layers that are Canvas instances get a LayoutUpdated handler; other layers still
        /// contribute elements but never trigger the event.
        /// </summary>
        public LineAdornmentLayer(IWpfTextView view)
        {
            this._view = view;
            this._debuggerInlineVariablesAdornmentLayer = this.GetAdornmentLayer("DebuggerInlineVariablesAdornmentLayer");
            this._pinnableTipsLayer = this.GetAdornmentLayer("PinnableTips");
            this._suggestionServiceEndOfLineAdornmentLayer = this.GetAdornmentLayer("SuggestionServiceEndOfLineAdornmentLayer");
            if (this._pinnableTipsLayer is Canvas canvas1)
                canvas1.LayoutUpdated += PinnableTipsLayoutUpdated;
            if (this._suggestionServiceEndOfLineAdornmentLayer is Canvas canvas2)
                canvas2.LayoutUpdated += this.SuggestionServiceEndOfLineLayoutUpdated;
            if (this._debuggerInlineVariablesAdornmentLayer is Canvas canvas3)
                canvas3.LayoutUpdated += this.DebuggerInlineVariablesLayoutUpdated;
        }

        private void SuggestionServiceEndOfLineLayoutUpdated(object sender, EventArgs e)
        {
            // This handler is attached only when the layer is a Canvas, so the field is non-null
            // here; layout passes of an empty or hidden layer are not forwarded.
            if (this._suggestionServiceEndOfLineAdornmentLayer.IsEmpty || !(this._suggestionServiceEndOfLineAdornmentLayer is Canvas canvas) || !canvas.IsVisible)
                return;
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler layoutUpdated = this.LayoutUpdated;
            if (layoutUpdated == null)
                return;
            // The layer is passed as sender, letting subscribers tell which of the three layers
            // changed.
            layoutUpdated(_suggestionServiceEndOfLineAdornmentLayer, e);
        }

        private void DebuggerInlineVariablesLayoutUpdated(object sender, EventArgs e)
        {
            if (this._debuggerInlineVariablesAdornmentLayer.IsEmpty || !(this._debuggerInlineVariablesAdornmentLayer is Canvas canvas) || !canvas.IsVisible)
                return;
            EventHandler layoutUpdated = this.LayoutUpdated;
            if (layoutUpdated == null)
                return;
            layoutUpdated(_debuggerInlineVariablesAdornmentLayer, e);
        }

        private void PinnableTipsLayoutUpdated(object sender, EventArgs e)
        {
            if (this._pinnableTipsLayer.IsEmpty || !(this._pinnableTipsLayer is Canvas canvas) || !canvas.IsVisible)
                return;
            EventHandler layoutUpdated = this.LayoutUpdated;
            if (layoutUpdated == null)
                return;
            layoutUpdated(_pinnableTipsLayer, e);
        }

        /// <summary>
        /// Yields pinnable tips first, then debugger inline variables, then end-of-line
        /// suggestions, skipping any layer that is null or empty.
        /// </summary>
        private IEnumerable<IAdornmentLayerElement> GetElements()
        {
            if (_pinnableTipsLayer != null && !_pinnableTipsLayer.IsEmpty)
            {
                foreach (IAdornmentLayerElement element in _pinnableTipsLayer.Elements)
                    yield return element;
            }
            if (_debuggerInlineVariablesAdornmentLayer != null && !_debuggerInlineVariablesAdornmentLayer.IsEmpty)
            {
                foreach (IAdornmentLayerElement element in _debuggerInlineVariablesAdornmentLayer.Elements)
                    yield return element;
            }
            if (_suggestionServiceEndOfLineAdornmentLayer != null && !_suggestionServiceEndOfLineAdornmentLayer.IsEmpty)
            {
                foreach (IAdornmentLayerElement element in _suggestionServiceEndOfLineAdornmentLayer.Elements)
                    yield return element;
            }
        }

        public (double lineRight, double prevLineRight, double nextLineRight) GetLayerRights(int lineNumber)
        { 
            var lineRight = double.MinValue;
            var prevLineRight = double.MinValue;
            var nextLineRight = double.MinValue;
            foreach (IAdornmentLayerElement element in this.Elements)
            {
                if (element.Behavior == AdornmentPositioningBehavior.TextRelative && element.VisualSpan.HasValue)
                {
                    // The line is taken from the end of the adornment's visual span, so an
                    // adornment spanning several lines counts only for its last line.
                    var elementLine = this._view.TextSnapshot.GetLineNumberFromPosition(element.VisualSpan.Value.End);
                    if (elementLine >= lineNumber - 1 && elementLine <= lineNumber + 1)
                    {
                        // If the adornment's Canvas.Left was never set this is NaN, so its right
                        // edge is NaN and never wins the comparisons below.
                        var left = Canvas.GetLeft(element.Adornment);
                        var totalSize = Utilities.CalculateTotalSize(element.Adornment);
                        // Adornments whose measured width is zero or less are ignored, as they
                        // take no horizontal space.
                        if (totalSize.Width > 0.0)
                        {
                            var right = left + totalSize.Width;
                            if (elementLine == lineNumber)
                            {
                                if (lineRight < right)
                                    lineRight = right;
                            }
                            else if (elementLine == lineNumber - 1)
                            {
                                if (prevLineRight < right)
                                    prevLineRight = right;
                            }
                            else if (elementLine == lineNumber + 1 && nextLineRight < right)
                                nextLineRight = right;
                        }
                    }
                }
            }
            return (lineRight, prevLineRight, nextLineRight);
        }
    }
}
