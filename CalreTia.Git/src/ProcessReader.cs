/*
 * Runs a process and gathers its standard output and error text through asynchronous line events,
 * returning the output when the exit code is zero and the error text otherwise. The constructor
 * must run before the process starts, because it turns on redirection, sets the output encoding
 * and attaches the handlers. When BOM checking is on, only the first output line is inspected, and
 * a detected mark's encoding is used to reinterpret each later line. Read and ReadAsync each start
 * the process and begin line reading, so one reader supports one run. TimeScope's constructor and
 * Dispose do nothing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace CalreTia.Git
{
    internal class ProcessReader
    {
        private readonly Process _process;
        private readonly StringBuilder _outputBuilder;
        private readonly StringBuilder _errorBuilder;
        private Encoding? _bomEncoding;
        private readonly Encoding _currentEncoding;
        private bool _bomChecked;

        public ProcessReader(Process process, Encoding? encoding = null, bool checkBom = false)
        {
            _currentEncoding = encoding ?? Encoding.UTF8;
            _process = process;
            _process.StartInfo.RedirectStandardOutput = true;
            _process.StartInfo.RedirectStandardError = true;
            _process.OutputDataReceived += OutputDataReceived;
            _process.StartInfo.StandardOutputEncoding = _currentEncoding;
            _process.ErrorDataReceived += ErrorDataReceived;
            _outputBuilder = new StringBuilder();
            _errorBuilder = new StringBuilder();
            // When checkBom is false this starts true, so OutputDataReceived skips detection
            // entirely.
            _bomChecked = !checkBom;
        }

        private void ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            _errorBuilder.Append(e.Data);
            // A null Data marks end of stream and gets no newline, as in OutputDataReceived.
            if (e.Data != null)
                _errorBuilder.Append('\n');
        }

        /// <summary>
        /// Re-encodes the line with the configured encoding to see its leading bytes. On a
        /// recognized mark it rewrites data without the mark and returns that mark's encoding only
        /// when it differs from the configured one, otherwise null.
        /// </summary>
        private Encoding? GetBomEncoding(ref string? data)
        {
            if (string.IsNullOrEmpty(data)) return null;
            var bytes = _currentEncoding.GetBytes(data);
            // UTF-8
            if (bytes.Length >= 3 && bytes[0] == 0xef && bytes[1] == 0xbb && bytes[2] == 0xbf)
            {
                data = Encoding.UTF8.GetString(bytes.Skip(3).ToArray());
                if (_currentEncoding != Encoding.UTF8)
                    return Encoding.UTF8;
            }
            // UTF-32 LE
            else if (bytes.Length >= 4 && bytes[0] == 0xff && bytes[1] == 0xfe && bytes[2] == 0x00 && bytes[3] == 0x00)
            {
                // UTF-32 LE is tested before UTF-16 LE because both start with FF FE, and only the
                // two trailing zero bytes tell them apart.
                data = Encoding.UTF32.GetString(bytes.Skip(4).ToArray());
                if (_currentEncoding != Encoding.UTF32)
                    return Encoding.UTF32;
            }
            // UTF-16 LE
            else if (bytes.Length >= 2 && bytes[0] == 0xff && bytes[1] == 0xfe)
            {
                data = Encoding.Unicode.GetString(bytes.Skip(2).ToArray());
                if (_currentEncoding != Encoding.Unicode)
                    return Encoding.Unicode;
            }
            // UTF-16 BE
            else if (bytes.Length >= 2 && bytes[0] == 0xfe && bytes[1] == 0xff)
            {
                data = Encoding.BigEndianUnicode.GetString(bytes.Skip(2).ToArray());
                if (_currentEncoding != Encoding.BigEndianUnicode)
                    return Encoding.BigEndianUnicode;
            }
            // UTF-7
            else if (bytes.Length >= 3 && bytes[0] == 0x2b && bytes[1] == 0x2f && bytes[2] == 0x76)
            {
                var index = 3;
                if (bytes.Length >= 4)
                {
                    // A fourth byte matching one of these values is treated as part of the mark
                    // and skipped, giving index 4; otherwise only three bytes are skipped.
                    if (bytes[3] == 0x38 || bytes[3] == 0x39 || bytes[3] == 0x2b || bytes[3] == 0x2f)
                    {
                        index = 4;
                    }
                }
                data = Encoding.UTF7.GetString(bytes.Skip(index).ToArray());
                if (_currentEncoding != Encoding.UTF7)
                    return Encoding.UTF7;
            }
            return null;
        }

        private void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!_bomChecked)
            {
                var data = e.Data;
                // The flag is set before detection, so later lines never re-enter this branch,
                // even when this first Data was null or empty.
                _bomChecked = true;
                _bomEncoding = GetBomEncoding(ref data);
                _outputBuilder.Append(data);
            }
            else if (!string.IsNullOrEmpty(e.Data))
            {
                // Later lines are turned back into bytes with the configured encoding and decoded
                // with the detected encoding; with no detected encoding the line is appended as
                // received.
                _outputBuilder.Append((_bomEncoding?.GetString(_currentEncoding.GetBytes(e.Data))) ?? e.Data);
            }

            // Every non-null line, including an empty one, gets a trailing newline.
            if (e.Data != null)
                _outputBuilder.Append('\n');
        }

        public string Read()
        {
            using var scope = new TimeScope();
            _process.Start();
            _process.BeginErrorReadLine();
            _process.BeginOutputReadLine();
            // Waiting with no timeout also waits for the redirected streams to reach end of file,
            // so both builders are complete before one is returned.
            _process.WaitForExit();
            return _process.ExitCode == 0 ? _outputBuilder.ToString() : _errorBuilder.ToString();
        }

        public async Task<string> ReadAsync()
        {
            // The blocking start and wait run on a thread-pool thread so the caller is not held,
            // and unlike Read no TimeScope is opened.
            await Task.Run(() =>
            {
                _process.Start();
                _process.BeginErrorReadLine();
                _process.BeginOutputReadLine();
                _process.WaitForExit();
            });
            return _process.ExitCode == 0 ? _outputBuilder.ToString() : _errorBuilder.ToString();
        }
    }

    public class TimeScope : IDisposable
    {
        public TimeScope()
        {

        }

        public void Dispose()
        {

        }
    }
}
