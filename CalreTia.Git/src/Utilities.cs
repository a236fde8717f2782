using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalreTia.Git.Core;

namespace CalreTia.Git
{
    internal class Utilities
    {
        /// <summary>
        /// Splits the input string by spaces or tabs and returns a tuple containing the first and second parts.
        /// </summary>
        /// <param name="line">The input string to be split.</param>
        /// <returns>Returns a tuple containing the first and second parts. If the input string does not contain two parts, returns null.</returns>
        public static (string, string)? LineSplit(string? line)
        {
            var split = line?.Split(new[] { ' ', '\t' }, 2);
            return split is null || split.Length != 2 ? null : (split[0], split[1]);
        }

        /// <summary>
        /// Parses a string representation of timezone offset and returns a TimeSpan object representing the offset.
        /// </summary>
        /// <param name="timezoneStr">The string representation of timezone offset. Format: [+-]Eg. +0800, -0700</param>
        /// <returns>Returns a TimeSpan object representing the offset. If the input string is invalid, it throws an ArgumentException.</returns>
        public static TimeSpan ParseTimezoneOffset(string timezoneStr)
        {
            // Expects exactly five characters, such as "+0800"; any sign other than '+' gives a
            // negative offset, and non-digits make int.Parse throw.
            if (string.IsNullOrEmpty(timezoneStr) || timezoneStr.Length != 5)
            {
                throw new ArgumentException("时区格式无效");
            }

            // 提取符号、小时和分钟
            var sign = timezoneStr[0];
            var hours = int.Parse(timezoneStr.Substring(1, 2));
            var minutes = int.Parse(timezoneStr.Substring(3, 2));

            // 创建时区偏移的TimeSpan
            var offset = new TimeSpan(hours, minutes, 0);

            // 如果符号是负号，调整为负方向偏移
            return sign == '+' ? offset : -offset;
        }

        /// <summary>
        /// 相对路径
        /// </summary>
        public static string GetRelativePath(string path, string root)
        {
            // Separators are normalised to '/' before the prefix test, so root must also use '/'
            // to match.
            path = path?.Replace(Path.DirectorySeparatorChar, '/') ?? "";
            path = path.StartsWith(root)
                ? path.Substring(root.Length).TrimStart('/')
                : path;
            return path;
        }

        /// <summary>
        /// 解析
        /// </summary>
        public static GitSignature ReadSignature(StringReader reader)
        {
            var signature = new GitSignature();
            var line = LineSplit(reader.ReadLine());
            if (line?.Item1 is "author" or "committer")
                signature.Name = line?.Item2;
            line = LineSplit(reader.ReadLine());
            if (line?.Item1 is "author-mail" or "committer-mail")
                signature.Email = line?.Item2.Trim('<', '>');
            line = LineSplit(reader.ReadLine());
            if (line?.Item1 is "author-time" or "committer-time")
            {
                var zoneLine = LineSplit(reader.ReadLine());
                if (zoneLine?.Item1 is "committer-tz" or "author-tz")
                {
                    // The Unix seconds are moved to the given offset, for example 0 with "+0800"
                    // gives 1970-01-01 08:00 +08:00.
                    signature.When = DateTimeOffset
                        .FromUnixTimeSeconds(long.Parse(line.Value.Item2.Trim()))
                        .ToOffset(ParseTimezoneOffset(zoneLine.Value.Item2.Trim()));
                }
            }
            else if (line?.Item1 is "author-date" or "committer-date")
                signature.When = DateTimeOffset.Parse(line?.Item2);
            return signature;
        }

        /// <summary>
        /// 解析git head
        /// ref: https://git-scm.com/docs/git-rev-parse
        /// ref: https://git-scm.com/book/en/v2/Git-Internals-Git-References
        /// </summary>
        public static GitHead? ParseHead(string? text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                using var reader = new StringReader(text);
                while (reader.Peek() != -1)
                {
                    var line = reader.ReadLine();
                    if (line?.Length == 40)
                    {
                        var head = new GitHead
                        {
                            CommitSHA = line
                        };
                        var branchLine = LineSplit(reader.ReadLine());
                        if (branchLine?.Item1 is "branch")
                        {
                            head.BranchName = branchLine?.Item2.Split(',')?.FirstOrDefault();
                            // Removes the first 8 characters of the first comma-separated name; a
                            // name of 8 characters or fewer becomes empty.
                            if (head.BranchName?.Length > 8) head.BranchName = head.BranchName.Substring(8);
                            else head.BranchName = "";
                        }
                        head.Author = ReadSignature(reader);
                        // Everything after the signature lines is taken as the message, with
                        // trailing line breaks removed.
                        head.Message = reader.ReadToEnd()?.TrimEnd('\r', '\n');
                        return head;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 解析
        /// </summary>
        public static Dictionary<string, string>? ParseRemotes(string? text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                using var reader = new StringReader(text);
                Dictionary<string, string> remotes = new Dictionary<string, string>();
                while (reader.Peek() != -1)
                {
                    var infos = LineSplit(reader.ReadLine());
                    if (infos is not null) remotes[infos.Value.Item1] = infos.Value.Item2?.Replace(" (fetch)", "").Replace(" (push)", "").Trim();
                }
                return remotes;
            }
            catch
            {
                return null;
            }
        }
    }
}
