/*
 * Buffers log lines in memory and writes them in batches to a file of this instance under the temp
 * folder. LogInfo stamps each message with the local time and queues it, but only while the
 * RecordLogsOpen option is on. A one-shot timer with a one-second interval drains the queue into
 * the file and then re-arms itself from the same option. An option-change handler starts or stops
 * the timer when that setting flips.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Security.Principal;
using System.Timers;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using GitLineCodeLens.Models;

namespace GitLineCodeLens
{
    internal class Logger
    {
        /// <summary>
        /// Creates the GitLineCodeLens folder under the temp path if it is absent, so the returned
        /// path always has an existing directory.
        /// </summary>
        private string GetPath()
        {
            string folder = Path.Combine(Path.GetTempPath(), "GitLineCodeLens");

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return Path.Combine(folder, _name + ".log");
        }
        
        /// <summary>
        /// Opens the log for appending and creates it if absent; any failure returns null instead
        /// of throwing.
        /// </summary>
        public StreamWriter GetWriter()
        {
            try
            {
                return File.AppendText(GetPath());
            }
            catch
            {
                return null;
            }
        }
    
        private readonly string _name;
        private readonly ConcurrentQueue<string> _queue = new ConcurrentQueue<string>();
        private Timer _timer = new Timer();

        public static Logger Instance = null;

        public Logger()
        {
            _timer.Interval = 1000;
            // With AutoReset off the timer fires once per arming, and Timer_Elapsed re-enables it
            // in its finally block.
            _timer.AutoReset = false;
            _timer.Elapsed += Timer_Elapsed;
            _timer.Enabled = Utilities.Options.RecordLogsOpen;
            Utilities.Options.PropertyChanged += PropertyChanged;

            // A new GUID per instance gives each Logger its own file.
            _name = Guid.NewGuid().ToString();
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not GeneralOptionsModel model)
            {
                return;
            }

            if (e.PropertyName != nameof(GeneralOptionsModel.RecordLogsOpen))
            {
                return;
            }
            _timer.Enabled = model.RecordLogsOpen;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if(_queue.IsEmpty)
                {
                    return;
                }

                // Serializes file writes on this instance.
                lock(this)
                {
                    using (var writer = GetWriter())
                    {
                        // A file that cannot be opened keeps the lines queued for the next tick.
                        if (writer == null)
                        {
                            return;
                        }
                        while(_queue.IsEmpty == false)
                        {
                            if(_queue.TryDequeue(out string msg))
                            {
                                writer.WriteLine(msg);
                            }
                        }
                        writer.Flush();
                    }
                }
            }
            finally {

                _timer.Enabled = Utilities.Options.RecordLogsOpen;
            }
        }

        public void LogInfo(string msg)
        {
            if(Utilities.Options.RecordLogsOpen == false)
            {
                return;
            }
            // The G format gives the short date and long time of the current culture.
            _queue.Enqueue($"[{DateTime.Now:G}]:{msg}");
        }
    }
}
