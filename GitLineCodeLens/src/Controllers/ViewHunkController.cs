using System;
using GitLineCodeLens.Core;
using GitLineCodeLens.Models;
using Microsoft.VisualStudio.Text.Editor;

namespace GitLineCodeLens.Controllers
{
    /// <summary>
    /// Keeps one ViewHunkModel per view, following the caret line while the view has focus and
    /// turning the view's layout changes into the model's actions.
    /// </summary>
    internal class ViewHunkController
    {
        public ViewHunkModel GetView(IWpfTextView view)
        {
            return view.Properties.GetOrCreateSingletonProperty(typeof(ViewHunkModel), () => CreateModel(view));
        }

        /// <summary>
        /// Only a view that already has a model is refreshed, so a closed view gets no new one.
        /// </summary>
        public void RefreshLine(IWpfTextView view)
        {
            if (view.Properties.TryGetProperty(typeof(ViewHunkModel), out ViewHunkModel model))
            {
                model.RefreshLine();
            }
        }

        private static ViewHunkModel CreateModel(IWpfTextView view)
        {
            var model = new ViewHunkModel(view, Controller.Repository.GetRepository(view));

            // -1 is the model's "no line": a view without focus shows no blame.
            void UpdateLineNumber() => model.LineNumber.Value = view.HasAggregateFocus
                ? view.Caret.Position.BufferPosition.GetContainingLine().LineNumber
                : -1;
            void CaretChanged(object sender, CaretPositionChangedEventArgs e) => UpdateLineNumber();
            void FocusChanged(object sender, EventArgs e) => UpdateLineNumber();
            void LayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
            {
                // An edit changes the line's blame; any other layout change only moves the lens.
                if (Utilities.AnyEditBufferChanges(e))
                    model.RefreshLine();
                else
                    model.UpdateLine(LineActions.Update);
            }
            void Closed(object sender, EventArgs e)
            {
                view.Caret.PositionChanged -= CaretChanged;
                view.GotAggregateFocus -= FocusChanged;
                view.LostAggregateFocus -= FocusChanged;
                view.LayoutChanged -= LayoutChanged;
                view.Closed -= Closed;
                view.Properties.RemoveProperty(typeof(ViewHunkModel));
                ((IDisposable)model).Dispose();
            }

            view.Caret.PositionChanged += CaretChanged;
            view.GotAggregateFocus += FocusChanged;
            view.LostAggregateFocus += FocusChanged;
            view.LayoutChanged += LayoutChanged;
            view.Closed += Closed;
            UpdateLineNumber();
            return model;
        }
    }
}
