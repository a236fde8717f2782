/*
 * Extension helpers for the editor integration: a check on a lazily computed Git file status, two
 * ways to read a theme color, a filter on text view roles, and an HTTP GET that retries. Both
 * GetColor overloads must run on the UI thread, and each one turns a packed 32-bit theme value
 * into a WPF Color through ToColor. RetryGetAsync hands back either a successful response, which
 * the caller owns, or null. None of these helpers depends on another except through ToColor.
 */
using GitLineCodeLens.Core;
using Microsoft.Internal.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using CalreTia.Git.Core;
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace GitLineCodeLens.Extensions
{
    internal static class OtherExtension
    {
        /// <summary>
        /// Reading Value forces the lazy status to be computed. Any status other than Ignored,
        /// Unknown or NoHead counts as usable.
        /// </summary>
        public static bool IsOk(this SafeLazy<GitFileStatus> statusLazy)
        {
            GitFileStatus status = statusLazy.Value;
            return status != GitFileStatus.Ignored && status != GitFileStatus.Unknown && status != GitFileStatus.NoHead;
        }

        /// <summary>
        /// Returns null when the entry is missing, when its type is not CT_RAW, or when the lookup
        /// throws. Background brush and color keys read the Background value, and every other key
        /// type reads Foreground.
        /// </summary>
        public static Color? GetColor(this IVsColorTheme theme, ThemeResourceKey key)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(GetColor));
            try
            {
                IVsColorEntry colorEntry = theme[new ColorName { Category = key.Category, Name = key.Name }];
                
                if (colorEntry != null)
                {
                    if (key.KeyType == ThemeResourceKeyType.BackgroundBrush || key.KeyType == ThemeResourceKeyType.BackgroundColor)
                    {
                        // Only CT_RAW entries hold a packed value that ToColor can decode, so
                        // other color types fall through to null.
                        if (colorEntry.BackgroundType == (byte)__VSCOLORTYPE.CT_RAW)
                            return ToColor(colorEntry.Background);
                    }
                    else if (colorEntry.ForegroundType == (byte)__VSCOLORTYPE.CT_RAW)
                        return ToColor(colorEntry.Foreground);
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Takes the value's bytes in memory order, red in the lowest byte as the theme stores
        /// them. On a little-endian machine 0x11223344 gives bytes 44 33 22 11, so R=0x44,
        /// G=0x33, B=0x22, A=0x11.
        /// </summary>
        private static Color ToColor(uint rgba)
        {
            byte[] abgr = BitConverter.GetBytes(rgba);
            return Color.FromArgb(abgr[3], abgr[0], abgr[1], abgr[2]);
        }

        /// <summary>
        /// True when the view has at least one of these five roles. A view whose role set holds
        /// none of them returns false.
        /// </summary>
        public static bool HasRole(this ITextViewRoleSet roles)
        {
            if (roles.Contains(PredefinedTextViewRoles.Debuggable) ||
                    roles.Contains(PredefinedTextViewRoles.Document) ||
                    roles.Contains(PredefinedTextViewRoles.PrimaryDocument) ||
                    roles.Contains(PredefinedTextViewRoles.Analyzable) ||
                    roles.Contains(PredefinedTextViewRoles.Editable))
                return true;

            return false;
        }

        /// <summary>
        /// Unlike the IVsColorTheme overload, this one never returns null: any exception gives
        /// default(Color), with all four channels zero. Brush and color key types map to the same
        /// themed color type.
        /// </summary>
        public static Color GetColor(this IVsColorThemeService theme, ThemeResourceKey key)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(GetColor));
            try
            {
                Guid category = key.Category;

                if (key.KeyType == ThemeResourceKeyType.BackgroundColor || key.KeyType == ThemeResourceKeyType.BackgroundBrush)
                    return ToColor(theme.GetCurrentColorValue(ref category, key.Name, (uint)__THEMEDCOLORTYPE.TCT_Background));

                return ToColor(theme.GetCurrentColorValue(ref category, key.Name, (uint)__THEMEDCOLORTYPE.TCT_Foreground));
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// Makes at most three attempts and returns the first response with a success status. It
        /// returns null when the token is already cancelled, when Utilities.BreakStatus accepts a
        /// failed status code, or after three failures. An exception counts as a failed attempt.
        /// The token is only checked before each attempt and is not passed to SendAsync.
        /// </summary>
        public static async Task<HttpResponseMessage> RetryGetAsync(this HttpClient client, string url, CancellationToken cancellationToken = default, Action<HttpRequestMessage> config = null)
        {
            int times = 0;
            while (times < 3 && cancellationToken.IsCancellationRequested == false)
            {
                try
                {
                    using (var request = new HttpRequestMessage()
                    {
                        Method = HttpMethod.Get,
                        RequestUri = new Uri(url)
                    })
                    {
                        // Runs after the method and URI are set, so config can add headers or
                        // replace either value. Each attempt builds a fresh request.
                        config?.Invoke(request);

                        HttpResponseMessage response = await client.SendAsync(request);

                        // The caller owns and must dispose the returned response. Failed responses
                        // are disposed here.
                        if (response.IsSuccessStatusCode)
                        {
                            return response;
                        }
                        response.Dispose();

                        if (Utilities.BreakStatus(response.StatusCode))
                            return null;
                    }
                }
                catch
                {
                }

                // Thrown exceptions and failed statuses that do not break both reach this point,
                // and the next attempt starts with no delay.
                times++;
            }

            return null;
        }
    }
}
