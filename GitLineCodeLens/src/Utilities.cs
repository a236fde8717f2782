/*
 * Static helpers for an editor extension that shows git author and commit details next to code.
 * TextFormat fills a template with values from a hunk and calls GetAge for relative ages. Options
 * and AvatarProvider each hold one shared instance, built on first read; the first UpdateSetting
 * overload writes setting changes into that Options instance, and the snapshot overload writes
 * into a caller's snapshot instead. The rest works on its own: WPF size and text measuring, color
 * and hex conversion, text-buffer version checks, line splitting, and a UI-thread dump of theme
 * colors to a JSON file in a temp folder. Version raises VersionChanged only when the value really
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using GitLineCodeLens.Avatars;
using GitLineCodeLens.Core;
using GitLineCodeLens.Enums;
using GitLineCodeLens.Extensions;
using GitLineCodeLens.Options;
using Microsoft.Internal.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Extensibility.Settings;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using CalreTia.Git.Core;

namespace GitLineCodeLens
{
    static class Utilities
    {
        public const int Interval = 17;

        public const int AnimationDuration = 125;

        static int _version = 0;

        /// <summary>
        /// Matches "{Name}" or "{Name|param}": group 2 is the name and group 3 is "|param" with its
        /// bar. The lazy match stops the name at the first bar or closing brace.
        /// </summary>
        static readonly Regex regexText = new Regex(@"(\{(\w+?)(\|\w+)?\})", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Built by CreateAvatarProvider on the first read of AvatarProvider, then shared by every
        /// later caller.
        /// </summary>
        static readonly SafeLazy<IAvatarProvider> _avatarProvider = new SafeLazy<IAvatarProvider>(CreateAvatarProvider);

        /// <summary>
        /// Built by CreateBlameOptions on the first read of Options, then shared;
        /// UpdateSetting(ISettingValue) changes this one instance.
        /// </summary>
        static readonly SafeLazy<GitBlameOptions> _blameOptions = new SafeLazy<GitBlameOptions>(CreateBlameOptions);

        /// <summary>
        /// Win32 call that moves the mouse pointer to screen coordinates and returns whether the
        /// move worked.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);

        /// <summary>
        /// Cuts a string only when it is longer than maxLength plus the ellipsis. With the
        /// defaults, up to 33 characters come back unchanged, and 34 characters become the first 30
        /// plus "...", which is 33. A null msg makes the lifted comparison false, so null is
        /// returned.
        /// </summary>
        public static string SubStr(string msg, int maxLength = 30, string ellipsis = "...")
        {
            return msg?.Length > (maxLength + ellipsis.Length) ? string.Concat(msg.Substring(0, maxLength), ellipsis) : msg;
        }

        public static event Action<int> VersionChanged;

        public static int Version
        {
            get => _version;
            // VersionChanged fires only on a real change, so setting the same number twice
            // notifies listeners once.
            set
            {
                if (value != _version)
                {
                    _version = value;
                    VersionChanged?.Invoke(value);
                }
            }
        }

        public static string VersionStr { get; set; }

        public static string AvatarCachePath { get; set; }

        /// <summary>
        /// Returns the larger of the element's own actual size and each visual child's size plus
        /// its margins, found by recursion. It takes the maximum, not the sum, so children are
        /// treated as if laid over the same origin. An element that is not a FrameworkElement gives
        /// 0×0, and such children are skipped.
        /// </summary>
        public static Size CalculateTotalSize(UIElement uiElement)
        {
            double maxWidth = 0;
            double maxHeight = 0;

            if (uiElement is FrameworkElement element)
            {
                maxWidth = element.ActualWidth;
                maxHeight = element.ActualHeight;

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                {
                    if (VisualTreeHelper.GetChild(element, i) is FrameworkElement childElement)
                    {
                        Size childSize = CalculateTotalSize(childElement);
                        maxWidth = Math.Max(maxWidth, childSize.Width + childElement.Margin.Left + childElement.Margin.Right);
                        maxHeight = Math.Max(maxHeight, childSize.Height + childElement.Margin.Top + childElement.Margin.Bottom);
                    }
                }
            }

            return new Size(maxWidth, maxHeight);
        }

        /// <summary>
        /// Given a <see cref="ITextVersion"/>, starting from the version's Next until
        /// oldVersion is found, returns true if any changes exist. Both versions must be
        /// from the same <see cref="ITextBuffer"/>, and oldVersion must come before newVersion.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static bool AnyEditBufferChanges(TextViewLayoutChangedEventArgs e)
        {
            // Compares the edit snapshots of the old and new view states, so the question is about
            // text edits; a layout change such as scrolling alone leaves both on the same version
            // and gives false.
            return AnyChanges(e.OldViewState.EditSnapshot.Version, e.NewViewState.EditSnapshot.Version);
        }

        /// <summary>
        /// Given a <see cref="ITextVersion"/>, starting from the version's Next until
        /// oldVersion is found, returns true if any changes exist. Both versions must be
        /// from the same <see cref="ITextBuffer"/>, and oldVersion must come before newVersion.
        /// </summary>
        /// <param name="oldVersion"></param>
        /// <param name="newVersion"></param>
        /// <returns></returns>
        public static bool AnyChanges(ITextVersion oldVersion, ITextVersion newVersion)
        {
            if (oldVersion.TextBuffer != newVersion.TextBuffer)
            {
                throw new ArgumentException("Versions must apply to the same text buffer");
            }

            if (oldVersion.VersionNumber > newVersion.VersionNumber)
            {
                throw new ArgumentException("oldVersion must be before newVersion.");
            }

            // Each version's Changes holds the edits that lead to its Next, so the walk checks old
            // up to, but not including, new. For versions 3 to 5 it checks the changes of 3 and 4.
            // Equal versions return false at once.
            while (oldVersion != newVersion)
            {
                if (oldVersion.Changes.Count > 0)
                    return true;

                oldVersion = oldVersion.Next;
            }
            return false;
        }

        /// <summary>
        /// Copies the text between matches unchanged and puts each placeholder's value in its
        /// place. A hunk with no Author gives an empty string, whatever the format.
        /// </summary>
        public static string TextFormat(this GitLineHunk hunk, string format, string email)
        {
            if (hunk.Author == null)
            {
                return string.Empty;
            }

            var sb = new System.Text.StringBuilder();
            var prevIndex = 0;
            // Example: for "{Author|10} · {Age}" the first match yields name "Author" and param
            // "|10", and the literal " · " between the matches is copied by the prevIndex logic
            // below.
            for (var m = regexText.Match(format); m != null && m.Success; m = m.NextMatch())
            {
                var name = m.Result("$2");
                var param = m.Result("$3");
                var isNumber = false;
                int paramIntValue = 0;
                if (!string.IsNullOrEmpty(param))
                {
                    // A param that is not a number leaves isNumber false, so the value is not
                    // truncated.
                    isNumber = int.TryParse(param.Trim('|'), out paramIntValue);
                }

                var value = string.Empty;
                // Names are compared case-sensitively even though the regex ignores case. A token
                // whose name or casing is not listed matches the regex but keeps value empty, so
                // it is removed from the output.
                switch (name)
                {
                    case "Author":
                        // The hunk author's email is compared with the given email; on a match the
                        // localized "you" text replaces the name.
                        value = hunk.Author.Email != email ? hunk.Author.Name : VSPackage.You;
                        break;
                    case "Age":
                        value = Utilities.GetAge(hunk.Author.When.LocalDateTime);
                        break;
                    case "Message":
                        value = MarkdownParser.ParseCode(hunk.Commit.Summary)?.TrimEnd('\n');
                        break;
                    case "Email":
                        value = hunk.Author.Email;
                        break;
                    case "Id":
                        value = hunk.Commit.SHA;
                        break;
                    case "Date":
                        value = hunk.Author.When.LocalDateTime.ToString("G");
                        break;
                }

                // Only a positive number truncates, through SubStr with its default "..."
                // ellipsis; for example "{Message|20}" keeps up to 23 characters whole.
                if (isNumber && paramIntValue > 0)
                {
                    value = Utilities.SubStr(value, paramIntValue);
                }

                if (m.Index > prevIndex)
                {
                    sb.Append(format.Substring(prevIndex, m.Index - prevIndex));
                }

                // prevIndex moves past the placeholder so that its braces are never copied; the
                // final Substring after the loop adds whatever text follows the last match.
                prevIndex = m.Index + m.Length;
                sb.Append(value);
            }

            sb.Append(format.Substring(prevIndex));
            return sb.ToString();
        }

        public static IAvatarProvider CreateAvatarProvider()
        {
            return new AvatarProvider();
        }

        public static IAvatarProvider AvatarProvider => _avatarProvider.Value;


        public static GitBlameOptions Options => _blameOptions.Value;

        private static GitBlameOptions CreateBlameOptions()
        {
            return new GitBlameOptions();
        }

        public async static Task RunAsync(Func<Task> task)
        {
            // Runs the delegate through the Visual Studio joinable task factory and completes when
            // the delegate's task completes.
            await ThreadHelper.JoinableTaskFactory.RunAsync(task);
        }

        public static void RunTask(Func<Task> task)
        {
            // Starts the same work but returns before it finishes, since the returned task is not
            // awaited.
            RunAsync(task);
        }


        /// <summary>
        /// Splits on '\n' only, so each span keeps its own line break and a "\r\n" pair stays
        /// inside one span. "a\nb" gives [0,2) and [2,3); "a\n" gives one span; an empty string
        /// gives an empty list.
        /// </summary>
        public static List<Span> GetLineSpans(string text)
        {
            int spanStart = 0;
            int spanLength = 0;

            var spans = new List<Span>();

            foreach (var c in text)
            {
                spanLength++;

                if (c == '\n')
                {
                    spans.Add(new Span(spanStart, spanLength));
                    spanStart += spanLength;
                    spanLength = 0;
                }
            }

            // Adds the last piece when the text does not end with '\n'.
            if (spanLength > 0)
                spans.Add(new Span(spanStart, spanLength));

            return spans;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and writes each of the 16 hash bytes as two lowercase hex digits,
        /// giving a 32-character string.
        /// </summary>
        public static string GetMd5Hex(string msg)
        {
            using (var md5 = MD5.Create())
            {
                var data = md5.ComputeHash(Encoding.UTF8.GetBytes(msg));
                var sBuilder = new StringBuilder();
                foreach (var b in data)
                {
                    sBuilder.Append(string.Format("{0:x2}", b));
                }
                return sBuilder.ToString();
            }
        }

        /// <summary>
        /// Removes one trailing character at most: "ab//" with '/' becomes "ab/". Null and empty
        /// strings come back as they are.
        /// </summary>
        public static string TrimOne(this string str, char c)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            return str[str.Length - 1] == c ? str.Substring(0, str.Length - 1) : str;
        }

        /// <summary>
        /// Counts '\n' plus one, so null or empty gives 1 and "a\n" gives 2, because a trailing
        /// break starts a new line.
        /// </summary>
        public static int LineCount(this string lines)
        {
            var count = 1;
            if (string.IsNullOrEmpty(lines))
                return count;

            foreach (var c in lines)
            {
                if (c == '\n')
                    count++;
            }
            return count;
        }

        /// <summary>
        /// dpiXScale is passed as pixels-per-dip. The width includes trailing spaces, so text that
        /// ends in blanks still takes its full width. Empty text and any exception from
        /// FormattedText both give 0×0.
        /// </summary>
        public static Size MeasureTextReliable(Typeface typeface, string text, double fontSize, double lineHeight, double dpiXScale)
        {
            if (string.IsNullOrEmpty(text)) return new Size(0, 0);

            try
            {
                // The brush only meets the constructor's needs; it does not affect the measured
                // size. The culture falls back to the current UI culture when VSPackage.Culture is
                // null.
                var ft = new FormattedText(text, VSPackage.Culture ?? CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black, dpiXScale)
                {
                    Trimming = TextTrimming.None,
                    LineHeight = lineHeight,
                };

                return new Size(ft.WidthIncludingTrailingWhitespace, ft.Height);
            }
            catch (Exception)
            {
                return new Size(0, 0);
            }
        }

        public static bool BreakStatus(HttpStatusCode code)
        {
            // A plain membership test: it is true only for the twelve status codes listed and
            // false for every other code.
            return code == HttpStatusCode.NotFound
                || code == HttpStatusCode.Unauthorized
                || code == HttpStatusCode.Forbidden
                || code == HttpStatusCode.BadGateway
                || code == HttpStatusCode.BadRequest
                || code == HttpStatusCode.Conflict
                || code == HttpStatusCode.Continue
                || code == HttpStatusCode.Gone
                || code == HttpStatusCode.MethodNotAllowed
                || code == HttpStatusCode.NoContent
                || code == HttpStatusCode.UnsupportedMediaType
                || code == HttpStatusCode.ServiceUnavailable;
        }

        public static SolidColorBrush ToSolidColorBrush(uint rgba)
        {
            // BitConverter uses machine byte order; on a little-endian machine bytes[3] is the
            // highest byte. So 0x80FF0000 gives alpha 0x80 and red 0xFF, and the value reads as
            // ARGB whatever the parameter is named.
            var bytes = BitConverter.GetBytes(rgba);
            var brush = new SolidColorBrush(Color.FromArgb(bytes[3], bytes[2], bytes[1], bytes[0]));
            // Freezing makes the brush read-only, which lets WPF share it across threads.
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Picks the first bucket that fits: seconds under a minute, minutes under an hour, hours
        /// under 12 hours, then Today, Yesterday, days within a month, months within a year, years
        /// within 49 years, and Long_Ago beyond that. For example, 90 minutes gives "1" in
        /// NHoursAgo. A date in the future gives a negative elapsed time and lands in the seconds
        /// branch.
        /// </summary>
        public static string GetAge(DateTime date)
        {
            var elapsed = DateTime.Now - date;
            if (elapsed.TotalSeconds < 60)
            {
                return string.Format(VSPackage.NSecondsAgo, ((int)elapsed.TotalSeconds).ToString());
            }
            if (elapsed.TotalMinutes < 60)
            {
                return string.Format(VSPackage.NMinutesAgo, ((int)elapsed.TotalMinutes).ToString());
            }
            if (elapsed.TotalHours < 12)
            {
                return string.Format(VSPackage.NHoursAgo, ((int)elapsed.TotalHours).ToString());
            }
            // Reached only when at least 12 hours have passed, so an item from early this morning
            // reads Today rather than a large hour count.
            if (date.Date == DateTime.Today)
            {
                return VSPackage.Today;
            }
            if (date.Date.AddDays(1) == DateTime.Today)
            {
                return VSPackage.Yesterday;
            }
            if (DateTime.Now.AddMonths(-1) < date)
            {
                return string.Format(VSPackage.NDayAgo, ((int)elapsed.TotalDays).ToString());
            }
            if (DateTime.Now.AddMonths(-12) < date)
            {
                return string.Format(VSPackage.NMonthAgo, DiffMonth(DateTime.Now, date));
            }
            if (DateTime.Now.AddYears(-49) < date)
            {
                return string.Format(VSPackage.NYearAgo, DiffYear(DateTime.Now, date));
            }
            return VSPackage.Long_Ago;
        }

        /// <summary>
        /// Counts whole months: with now on day 10 and date on day 15 two calendar months earlier,
        /// 2 months minus 1 gives 1, because day 10 has not reached day 15. On the same day, the
        /// time of day decides.
        /// </summary>
        private static int DiffMonth(DateTime now, DateTime date)
        {
            var nt = DateTime.Now;
            var month = (nt.Year - date.Year) * 12 + now.Month - date.Month;
            // Subtracts one month unless the day number, or on an equal day the time of day, has
            // been reached.
            return month - ((now.Day > date.Day) || (now.Day == date.Day && now.TimeOfDay >= date.TimeOfDay) ? 0 : 1);
        }

        private static int DiffYear(DateTime now, DateTime date)
        {
            var nt = DateTime.Now;
            // Example: a five-year difference in years whose anniversary falls later in the
            // current year gives 5 minus 1, which is 4.
            var year = nt.Year - date.Year;
            // Subtracts one while the anniversary of date in now's year has not been reached.
            return year - (date.AddYears(year) <= now ? 0 : 1);
        }

        private static System.Windows.Media.Color GetColor(ThemeResourceKey key)
        {
            // VSColorTheme returns a System.Drawing color; its channels are copied into a WPF
            // Color.
            var color = VSColorTheme.GetThemedColor(key);
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Uses the same byte order as ToSolidColorBrush, so on little-endian the result reads
        /// "#AARRGGBB".
        /// </summary>
        private static string ToHexString(uint rgba)
        {
            var bytes = BitConverter.GetBytes(rgba);
            return $"#{bytes[3]:X2}{bytes[2]:X2}{bytes[1]:X2}{bytes[0]:X2}";
        }

        /// <summary>
        /// Accepts "#RRGGBB" or "#AARRGGBB" in any case; anything else, including three-digit forms
        /// or a missing '#', does not match.
        /// </summary>
        private static Regex _hexColor = new Regex(@"^#(?<a>[a-f0-9]{2})?(?<r>[a-f0-9]{2})(?<g>[a-f0-9]{2})(?<b>[a-f0-9]{2})$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static Color? FromHexColor(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
                return null;

            var match = _hexColor.Match(hex);
            if (match.Success)
            {

                // An unmatched optional group yields an empty string here, so "#FF0000" gets alpha
                // "ff", which is fully opaque. "#80FF0000" gives alpha 0x80.
                var a = match.Result("${a}");
                if (string.IsNullOrWhiteSpace(a))
                    a = "ff";

                return Color.FromArgb(
                    byte.Parse(a, NumberStyles.HexNumber),
                    byte.Parse(match.Result("${r}"), NumberStyles.HexNumber),
                    byte.Parse(match.Result("${g}"), NumberStyles.HexNumber),
                    byte.Parse(match.Result("${b}"), NumberStyles.HexNumber));
            }

            return null;
        }


        /// <summary>
        /// 打印编辑器和界面颜色，方便使用查看
        /// </summary>
        /// <param name="service"></param>
        public static void PrintAllColors(IVsColorThemeService service)
        {
            // Reads theme data through the color-theme service, so it must run on the UI thread
            // and throws otherwise.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(PrintAllColors));
            IVsColorTheme colorTheme = null;
            // Reflection is used because EditorAppearance is looked for on the runtime type. When
            // that property is missing or is not a Guid, colorTheme stays null and the editor
            // columns and the file-name suffix are left out.
            var editorAppearanceProperty = service.GetType().GetProperty("EditorAppearance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (editorAppearanceProperty != null)
            {
                var value = editorAppearanceProperty.GetValue(service);
                if (value is Guid editorThemeId)
                {
                    colorTheme = service.Themes.GetThemeFromId(editorThemeId);
                }
            }

            var colorNames = service.ColorNames;
            var allObj = new JsonObject();
            foreach (ColorName colorName in colorNames)
            {
                // Groups colors into one JSON object per category, made on the first color seen in
                // that category.
                if (!allObj.TryGetPropertyValue(colorName.Category.ToString(), out var obj))
                {
                    obj = new JsonObject();
                    allObj[colorName.Category.ToString()] = obj;
                }

                var color = service.CurrentTheme[colorName];
                var colorObj = new JsonObject();
                // Raw and VS-resolved values are written only when the type field is non-zero; the
                // E-prefixed entries come from service.GetColor and are written for every color.
                if (color.BackgroundType != 0)
                {
                    colorObj["Background"] = ToHexString(color.Background);
                    colorObj["VSBackground"] = GetColor(new ThemeResourceKey(colorName.Category, colorName.Name, ThemeResourceKeyType.BackgroundColor)).ToString();
                }
                colorObj["EBackground"] = service.GetColor(new ThemeResourceKey(colorName.Category, colorName.Name, ThemeResourceKeyType.BackgroundColor)).ToString();

                if (color.ForegroundType != 0)
                {
                    colorObj["Foreground"] = ToHexString(color.Foreground);
                    colorObj["VSForeground"] = GetColor(new ThemeResourceKey(colorName.Category, colorName.Name, ThemeResourceKeyType.ForegroundColor)).ToString();
                }
                colorObj["EForeground"] = service.GetColor(new ThemeResourceKey(colorName.Category, colorName.Name, ThemeResourceKeyType.ForegroundColor)).ToString();

                if (colorTheme != null)
                {
                    color = colorTheme[colorName];
                    if (color.BackgroundType != 0)
                    {
                        colorObj["EditorBackground"] = ToHexString(color.Background);
                    }
                    if (color.ForegroundType != 0)
                    {
                        colorObj["EditorForeground"] = ToHexString(color.Foreground);
                    }
                }

                obj[colorName.Name] = colorObj;
            }

            // Names the file after the current theme, adding "-" and the editor theme's name when
            // one was found, and overwrites any file of that name in the temp folder.
            var postfix = colorTheme != null ? "-" + colorTheme.Name : "";
            File.WriteAllText(
                GetPath($"{service.CurrentTheme.Name}{postfix}.json"),
                allObj.ToJsonString());
        }

        /// <summary>
        /// Creates the "GitLineCodeLens" folder under the user's temp path when it is missing, then
        /// joins the file name onto it.
        /// </summary>
        public static string GetPath(string fileName)
        {
            var folder = Path.Combine(Path.GetTempPath(), "GitLineCodeLens");
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Matches the setting's identifier against each definition in turn; the first match sets
        /// one property on the shared Options, and an identifier that matches none changes nothing.
        /// </summary>
        public static void UpdateSetting(ISettingValue settingValue)
        {
            var options = Options;

            if (SettingDefinitions.UseLocalGit.FullId == settingValue.SettingIdentifier)
            {
                options.UseLocalGit = settingValue.Value<bool>();
            }

            else if (SettingDefinitions.ShowAvatarInLine.FullId == settingValue.SettingIdentifier)
            {
                options.ShowAvatarInLine = settingValue.Value<bool>();
            }

            else if (SettingDefinitions.AvatarOpacity.FullId == settingValue.SettingIdentifier)
            {
                // Numeric settings come in as decimal and are converted to the options' double
                // properties; the opacity settings follow the same path.
                options.AvatarOpacity = (double)settingValue.Value<decimal>();
            }

            else if (SettingDefinitions.CustomAvatarSource.FullId == settingValue.SettingIdentifier)
            {
                options.CustomAvatarSource = settingValue.Value<string>();
            }

            else if (SettingDefinitions.HideUncommitInformation.FullId == settingValue.SettingIdentifier)
            {
                options.HideUncommitInformation = settingValue.Value<bool>();
            }

            else if (SettingDefinitions.IgnoreTrimWhiteSpace.FullId == settingValue.SettingIdentifier)
            {
                options.IgnoreTrimWhiteSpace = settingValue.Value<bool>();
            }

            else if (SettingDefinitions.InlineBlameAnimateEnable.FullId == settingValue.SettingIdentifier)
            {
                options.InlineBlameAnimateEnable = settingValue.Value<bool>();
            }

            else if (SettingDefinitions.InlineBlameEnable.FullId == settingValue.SettingIdentifier)
            {
                options.InlineBlameEnable = settingValue.Value<bool>();
            }

            else if (SettingDefinitions.InlineBlameFormat.FullId == settingValue.SettingIdentifier)
            {
                options.InlineBlameFormat = settingValue.Value<string>();
            }

            else if (SettingDefinitions.InlineBlameTextColor.FullId == settingValue.SettingIdentifier)
            {
                options.InlineBlameTextColor = settingValue.Value<string>();
            }

            else if (SettingDefinitions.InlineBlameTextOpacity.FullId == settingValue.SettingIdentifier)
            {
                options.InlineBlameTextOpacity = (double)settingValue.Value<decimal>();
            }

            else if (SettingDefinitions.InlineBlameTriggerMode.FullId == settingValue.SettingIdentifier)
            {
                // Only the exact string "MouseHover" selects MouseHover; any other value, null
                // included, falls back to Ctrl.
                options.InlineBlameTriggerMode = settingValue.Value<string>() == nameof(TriggerMode.MouseHover) ? TriggerMode.MouseHover : TriggerMode.Ctrl;
            }

            else if (SettingDefinitions.MarginBlameEnable.FullId == settingValue.SettingIdentifier)
            {
                options.MarginBlameEnable = settingValue.Value<bool>();
            }

            else if (SettingDefinitions.MarginBlameFormat.FullId == settingValue.SettingIdentifier)
            {
                options.MarginBlameFormat = settingValue.Value<string>();
            }

            else if (SettingDefinitions.PersonalAccessToken.FullId == settingValue.SettingIdentifier)
            {
                options.PersonalAccessToken = settingValue.Value<string>();
            }
        }

        public static void UpdateSetting(GitBlameSettingsSnapshot snapshot, GitBlameOptions options)
        {
        }

        /// <summary>
        /// Update Settings to Snapshot
        /// </summary>
        /// <param name="settingValue"></param>
        /// <param name="snapshot"></param>
        public static void UpdateSetting(ISettingValue settingValue, GitBlameSettingsSnapshot snapshot)
        {
            if (SettingDefinitions.UseLocalGit.FullId == settingValue.SettingIdentifier)
            {
                snapshot.UseLocalGit = settingValue.ConvertTo<bool>();
            }

            else if (SettingDefinitions.ShowAvatarInLine.FullId == settingValue.SettingIdentifier)
            {
                snapshot.ShowAvatarInLine = settingValue.ConvertTo<bool>();
            }

            else if (SettingDefinitions.AvatarOpacity.FullId == settingValue.SettingIdentifier)
            {
                snapshot.AvatarOpacity = settingValue.ConvertTo<decimal>();
            }

            else if (SettingDefinitions.CustomAvatarSource.FullId == settingValue.SettingIdentifier)
            {
                snapshot.CustomAvatarSource = settingValue.ConvertTo<string>();
            }

            else if (SettingDefinitions.HideUncommitInformation.FullId == settingValue.SettingIdentifier)
            {
                snapshot.HideUncommitInformation = settingValue.ConvertTo<bool>();
            }

            else if (SettingDefinitions.IgnoreTrimWhiteSpace.FullId == settingValue.SettingIdentifier)
            {
                snapshot.IgnoreTrimWhiteSpace = settingValue.ConvertTo<bool>();
            }

            else if (SettingDefinitions.InlineBlameAnimateEnable.FullId == settingValue.SettingIdentifier)
            {
                snapshot.InlineBlameAnimateEnable = settingValue.ConvertTo<bool>();
            }

            else if (SettingDefinitions.InlineBlameEnable.FullId == settingValue.SettingIdentifier)
            {
                snapshot.InlineBlameEnable = settingValue.ConvertTo<bool>();
            }

            else if (SettingDefinitions.InlineBlameFormat.FullId == settingValue.SettingIdentifier)
            {
                snapshot.InlineBlameFormat = settingValue.ConvertTo<string>();
            }

            else if (SettingDefinitions.InlineBlameTextColor.FullId == settingValue.SettingIdentifier)
            {
                snapshot.InlineBlameTextColor = settingValue.ConvertTo<string>();
            }

            else if (SettingDefinitions.InlineBlameTextOpacity.FullId == settingValue.SettingIdentifier)
            {
                snapshot.InlineBlameTextOpacity = settingValue.ConvertTo<decimal>();
            }

            else if (SettingDefinitions.InlineBlameTriggerMode.FullId == settingValue.SettingIdentifier)
            {
                snapshot.InlineBlameTriggerMode = settingValue.ConvertTo<string>();
            }

            else if (SettingDefinitions.MarginBlameEnable.FullId == settingValue.SettingIdentifier)
            {
                snapshot.MarginBlameEnable = settingValue.ConvertTo<bool>();
            }

            else if (SettingDefinitions.MarginBlameFormat.FullId == settingValue.SettingIdentifier)
            {
                snapshot.MarginBlameFormat = settingValue.ConvertTo<string>();
            }

            else if (SettingDefinitions.PersonalAccessToken.FullId == settingValue.SettingIdentifier)
            {
                snapshot.PersonalAccessToken = settingValue.ConvertTo<string>();
            }
        }

        /// <summary>
        /// LINQ Max over the arguments; called with no arguments it throws
        /// InvalidOperationException.
        /// </summary>
        public static double Max(params double[] data)
        {
            return data.Max();
        }
    }
}
