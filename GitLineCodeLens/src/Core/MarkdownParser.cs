/*
 * Renders a small Markdown subset, one line at a time, either as plain text or as WPF inlines.
 * Each line is first split on inline code spans and backslash escapes; in the inline form the text
 * between them is then searched for bold, italic and strikethrough markers, recursively, and
 * finally for links in angle brackets. Code spans become rounded boxes coloured from the current
 * theme, and links open their address through Process.Start when clicked. Both public entry points
 * run inside a TimeScope and return null for null or whitespace-only input.
 */
using GitLineCodeLens.Models;
using GitLineCodeLens.Themes;
using CalreTia.Git;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;


namespace GitLineCodeLens.Core
{
    internal static class MarkdownParser
    {
        /// <summary>
        /// First branch: a run of one to three backticks, non-empty content and the same run again,
        /// with no extra backtick touching either end and no unescaped backtick just before. Second
        /// branch: a backslash followed by one of \ * _ ~ or `. Both put the marker in group b and
        /// the content in group k; "a `x` b" gives b="`", k="x", and "\*" gives b="\", k="*".
        /// </summary>
        private static readonly Regex _codeRegex = new Regex("(?<!(?<!\\\\)`)(?<b>`{1,3})(?!`)(?<k>.+?)(?<!`)\\k<b>(?!`)|(?<b>\\\\)(?<k>[\\\\*_~`])", RegexOptions.Compiled | RegexOptions.IgnoreCase); // 反引号 转义字符
        /// <summary>
        /// Matches one to three asterisks, one to three underscores bounded by word boundaries, or
        /// exactly two tildes, around content that neither starts nor ends with whitespace.
        /// "**bold**" gives b="**", k="bold"; "* a *" does not match.
        /// </summary>
        private static readonly Regex _strongRegex = new Regex("(?<b>\\*{1,3})(?!\\**\\s)(?<k>.+?)(?<!\\s\\**)\\k<b>|(?<=\\b)(?<b>_{1,3})(?!_*\\s)(?<k>.+?)(?<!\\s_*)\\k<b>(?=\\b)|(?<b>~{2})(?!~*\\s)(?<k>.+?)(?<!\\s~*)\\k<b>", RegexOptions.Compiled | RegexOptions.IgnoreCase); // 加粗和倾斜
        /// <summary>
        /// Group 1 is the text between angle brackets when it starts with http: or https:, or
        /// contains an @.
        /// </summary>
        private static readonly Regex _linkRegex = new Regex(@"\<(https?\:[^>]+|[^>]+@[^>]+)\>", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Plain-text form: code spans are replaced by their trimmed content and escapes by the
        /// escaped character, while emphasis markers and links are kept as typed. Example: "run
        /// `git log` now \*" becomes "run git log now *".
        /// </summary>
        public static string ParseCode(string markdown)
        {
            using (new TimeScope())
            {
                if (string.IsNullOrWhiteSpace(markdown))
                {
                    return null;
                }

                var sb = new StringBuilder();
                using (var stringReader = new System.IO.StringReader(markdown))
                {
                    // The input is not blank, so the first ReadLine returns a line, and later
                    // reads only happen after Peek has found more input, so lineText is never
                    // null. Checking Peek before adding the separator joins lines with a single
                    // '\n' and drops a trailing line break.
                    while (true)
                    {
                        var lineText = stringReader.ReadLine();

                        // i marks the end of the last match, so the text between matches and after
                        // the last one is copied unchanged.
                        int i = 0;
                        for (var m = _codeRegex.Match(lineText); m.Success; m = m.NextMatch())
                        {
                            if (i < m.Index)
                            {
                                sb.Append(lineText.Substring(i, m.Index - i));
                            }
                            i = m.Index + m.Length;
                            var b = m.Result("${b}");
                            var k = m.Result("${k}");
                            // An escape keeps its one character as it is; a code span is trimmed,
                            // so "`  x  `" gives "x".
                            if (b == @"\")
                            {
                                sb.Append(k);
                            }
                            else
                            {
                                sb.Append(k.Trim());
                            }
                        }
                        if (i < lineText.Length)
                        {
                            sb.Append(lineText.Substring(i));
                        }

                        if (stringReader.Peek() == -1)
                        {
                            break;
                        }

                        sb.Append('\n');
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Same line walk as ParseCode, but the text between matches goes through the emphasis and
        /// link parsing, code spans become boxed inline elements, escapes become plain Runs, and
        /// lines are separated by LineBreak elements. Code and escaped content is never parsed for
        /// emphasis.
        /// </summary>
        public static List<Inline> ParseMarkdown(string markdown)
        {
            using (new TimeScope())
            {
                if (string.IsNullOrWhiteSpace(markdown))
                {
                    return null;
                }

                var inlineCollection = new List<Inline>();
                using (var stringReader = new System.IO.StringReader(markdown))
                {
                    while (true)
                    {
                        var lineText = stringReader.ReadLine();

                        int i = 0;
                        for (var m = _codeRegex.Match(lineText); m.Success; m = m.NextMatch())
                        {
                            if (i < m.Index)
                            {
                                inlineCollection.Add(ParseStrongText(lineText.Substring(i, m.Index - i)));
                            }
                            i = m.Index + m.Length;
                            var b = m.Result("${b}");
                            var k = m.Result("${k}");
                            if (b == @"\")
                            {
                                inlineCollection.Add(new Run(k));
                            }
                            else
                            {
                                inlineCollection.Add(GetInlineUI(k.Trim()));
                            }
                        }
                        if (i < lineText.Length)
                        {
                            inlineCollection.Add(ParseStrongText(lineText.Substring(i)));
                        }

                        if (stringReader.Peek() == -1)
                        {
                            break;
                        }

                        inlineCollection.Add(new LineBreak());
                    }
                }
                return inlineCollection;
            }
        }

        /// <summary>
        /// Returns the result of ParseLinkText when there is no emphasis; otherwise a Span holding
        /// the text around each match plus each match's content. The content is parsed again by
        /// this method, so nested markers such as "**a _b_**" give bold text with an italic part.
        /// </summary>
        private static Inline ParseStrongText(string text)
        {
            var m = _strongRegex.Match(text);
            int i = 0;
            if (!m.Success)
            {
                return ParseLinkText(text);
            }

            var span = new Span();
            for (; m.Success; m = m.NextMatch())
            {
                if (i < m.Index)
                {
                    span.Inlines.Add(ParseLinkText(text.Substring(i, m.Index - i)));
                }
                i = m.Index + m.Length;
                var b = m.Result("${b}");
                var k = m.Result("${k}");

                switch (b)
                {
                    default:
                        continue;

                    case "*":
                    case "_":
                        {
                            var inline = ParseStrongText(k);
                            // The style is set on the inline returned for the content, which may
                            // be a Run or a Span containing nested inlines; one marker character
                            // means italic.
                            inline.FontStyle = FontStyles.Italic;
                            span.Inlines.Add(inline);
                        }
                        continue;

                    case "**":
                    case "__":
                        {
                            var inline = ParseStrongText(k);
                            inline.FontWeight = FontWeights.Bold;
                            span.Inlines.Add(inline);
                        }
                        continue;

                    case "***":
                    case "___":
                        {
                            var inline = ParseStrongText(k);
                            inline.FontWeight = FontWeights.Bold;
                            inline.FontStyle = FontStyles.Italic;
                            span.Inlines.Add(inline);
                        }
                        continue;

                    case "~~":
                        {
                            var inline = ParseStrongText(k);
                            // Double tildes become a strikethrough decoration.
                            inline.TextDecorations = new TextDecorationCollection() { TextDecorations.Strikethrough };
                            span.Inlines.Add(inline);
                        }
                        continue;

                    case @"\":
                        span.Inlines.Add(k);
                        continue;
                }
            }
            if (i < text.Length)
            {
                span.Inlines.Add(ParseLinkText(text.Substring(i)));
            }

            return span;
        }

        /// <summary>
        /// Splits the text around angle-bracket links, returning a single Run when there is none
        /// and otherwise a Span of Runs and Hyperlinks.
        /// </summary>
        private static Inline ParseLinkText(string text)
        {
            var match = _linkRegex.Match(text);
            int i = 0;
            if (!match.Success)
            {
                return new Run(text);
            }
            var span = new Span();
            for (; match.Success; match = match.NextMatch())
            {
                if (i < match.Index)
                {
                    span.Inlines.Add(new Run(text.Substring(i, match.Index - i)));
                }
                i = match.Index + match.Length;
                var url = match.Result("$1");
                Hyperlink hyperlink = null;
                // A web address is used as the link target directly; anything else containing @ is
                // treated as an e-mail address behind a mailto: link. Text that makes no valid
                // address is kept as plain text.
                Uri uri;
                if (url.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
                {
                    if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                        hyperlink = new Hyperlink(new Run(url))
                        {
                            NavigateUri = uri
                        };
                }
                else if (url.Contains("@"))
                {
                    if (Uri.TryCreate("mailto:" + url, UriKind.Absolute, out uri))
                        hyperlink = new Hyperlink(new Run(url))
                        {
                            NavigateUri = uri
                        };
                }

                if (hyperlink != null)
                {
                    hyperlink.Click += HyperlinkClick;
                    span.Inlines.Add(hyperlink);
                }
                else
                {
                    span.Inlines.Add(new Run(match.Value));
                }
            }
            if (i < text.Length)
            {
                span.Inlines.Add(new Run(text.Substring(i)));
            }

            return span;
        }

        /// <summary>
        /// Marks the click as handled and hands the link's address to Process.Start; any exception
        /// from starting it is swallowed, so a failed open has no visible effect.
        /// </summary>
        private static void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (sender is Hyperlink hyperlink)
            {
                var url = hyperlink.NavigateUri?.ToString();
                try
                {
                    Process.Start(url);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Shows a code span as a single non-wrapping TextBlock inside a padded Border with rounded
        /// corners, wrapped in an InlineUIContainer centred on the text baseline. The fixed font
        /// size 11 with a block line height of 14 keeps the box the same height for any content,
        /// and both colours come from Theme.Instance.
        /// </summary>
        private static Inline GetInlineUI(string text)
        {
            var textblock = new TextBlock()
            {
                TextWrapping = TextWrapping.NoWrap,
                Text = text,
                FontSize = 11,
                Foreground = Theme.Instance.MarkdownCode,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                VerticalAlignment = VerticalAlignment.Center,
                LineHeight = 14
            };
            var border = new Border()
            {
                Padding = new Thickness(4, 1, 4, 1),
                VerticalAlignment = VerticalAlignment.Center,
                Child = textblock,
                Margin = new Thickness(2, 0, 2, 0),
                ClipToBounds = true,
                Background = Theme.Instance.Markdown,
                CornerRadius = new CornerRadius(4, 4, 4, 4)
            };
            var inline = new InlineUIContainer()
            {
                BaselineAlignment = BaselineAlignment.Center,
                Child = border
            };
            return inline;
        }
    }
}
