/*
 * Tracks one text view's current line and fetches that line's blame hunk and author avatar, then
 * raises events for the views. Setting LineNumber raises LineUpdated and restarts a one-shot
 * timer. When the timer fires, Changed cancels any earlier lookup, queries the repository off the
 * UI thread, then raises LineHunkChanged and AvatarChanged on the main thread. RefreshLine repeats
 * the lookup, or defers it until the view becomes visible. A line number of -1 clears the display.
 */
using GitLineCodeLens.Core;
using GitLineCodeLens.Properties;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using CalreTia.Git.Core;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;

namespace GitLineCodeLens.Models
{
    internal class ViewHunkModel : BaseModel, IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// A one-shot timer that debounces lookups. Setting Interval restarts the countdown, so
        /// quick successive line changes collapse into a single lookup.
        /// </summary>
        private readonly System.Timers.Timer _changedTimer;
        private readonly IWpfTextView _view;
        private readonly GitRepository _repository;
        /// <summary>
        /// Set when RefreshLine is called while the view is hidden; IsVisibleChanged consumes it.
        /// </summary>
        private bool _delayRefresh;
        /// <summary>
        /// Belongs to the latest lookup only; each timer tick cancels it and replaces it.
        /// </summary>
        private CancellationTokenSource _tokenSource;

        public event Action<GitLineHunk, CancellationToken> LineHunkChanged;
        public event Action<byte[], CancellationToken> AvatarChanged;
        public event Action<LineActions> LineUpdated;

        public ViewHunkModel(IWpfTextView view, GitRepository repository)
        {
            _view = view;
            _repository = repository;
            _changedTimer = new System.Timers.Timer()
            {
                AutoReset = false
            };

            _changedTimer.Elapsed += Changed;
            PropertyChanged += OnPropertyChanged;
            _view.VisualElement.IsVisibleChanged += IsVisibleChanged;
        }

        private void IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs a deferred refresh only when the view turns visible. Other visibility changes
            // do nothing.
            if (e.NewValue is bool value && value && _delayRefresh)
            {
                _delayRefresh = false;
                _changedTimer.Interval = Utilities.Interval;
                _changedTimer.Enabled = true;
            }
        }

        public ModelProperty<int> LineNumber => GetProperty<ModelProperty<int>>();

        private void Changed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread. Cancelling the previous token stops an older, slower
            // lookup from delivering a stale hunk after a newer one.
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
                _tokenSource.Dispose();
                _tokenSource = null;
            }

            // These early returns happen after the old token is cancelled but before a new one is
            // made, so nothing stays pending.
            if (LineHunkChanged == null)
                return;

            if (_repository.Loaded == false)
                return;

            _tokenSource = new CancellationTokenSource();
            CancellationToken token = _tokenSource.Token;

            Utilities.RunAsync(async () =>
            {
                try
                {
                    if (token.IsCancellationRequested == false)
                    {
                        // LineNumber converts implicitly to int, so the line read here is the one
                        // current when the lookup runs.
                        GitLineHunk hunk = await _repository.GetLineBlameAsync(LineNumber);

                        if (token.IsCancellationRequested)
                            return;

                        // The token is checked again after switching threads, because a newer tick
                        // may have cancelled it in between.
                        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                        if (token.IsCancellationRequested)
                            return;

                        LineHunkChanged?.Invoke(hunk, token);

                        if (AvatarChanged != null)
                        {
                            // The avatar is fetched only after the hunk handlers have run, and
                            // only when someone listens for it.
                            byte[] imageData = await _repository.GetAvatarDataAsync(hunk, token);

                            if (token.IsCancellationRequested == false)
                            {
                                AvatarChanged?.Invoke(imageData, token);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LineNumber))
            {
                // -1 means no current line: the display is told to clear and any pending lookup is
                // stopped.
                if(LineNumber == -1)
                {
                    UpdateLine(LineActions.Clear);
                    _changedTimer.Enabled = false;
                    return;
                }

                UpdateLine(LineActions.LineNumber);
                _changedTimer.Interval = Utilities.Interval;
                _changedTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Asks for a lookup of the current line again. Nothing happens when there is no line.
        /// </summary>
        public void RefreshLine()
        {
            if (LineNumber == -1)
                return;

            if (_view.VisualElement.IsVisible)
            {
                _changedTimer.Interval = Utilities.Interval;
                _changedTimer.Enabled = true;
            }
            else
                _delayRefresh = true;
        }

        public void UpdateLine(LineActions action)
        {
            LineUpdated?.Invoke(action);
        }

        /// <summary>
        /// Clearing the events means a lookup already in progress finds no handlers and delivers
        /// nothing. The guard makes a second Dispose a no-op.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_disposed == false)
            {
                _disposed = true;
                _changedTimer?.Dispose();

                LineHunkChanged = null;
                LineUpdated = null;
                AvatarChanged = null;

                _tokenSource?.Dispose();
                _tokenSource = null;
            }
        }
    }
}
