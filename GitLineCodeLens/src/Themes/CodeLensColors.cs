/*
 * Groups theme resource keys under one category GUID. Each key pairs that category with a color
 * name and a ThemeResourceKeyType, which selects whether the background or the foreground value of
 * that theme entry is read.
 */
namespace GitLineCodeLens.Themes
{
    using System;
    using Microsoft.VisualStudio.Shell;

    internal class CodeLensColors
    {
        public static readonly Guid Category = new Guid("fc88969a-cbed-4940-8f48-142a503e2381");

        public static readonly ThemeResourceKey IndicatorText = new ThemeResourceKey(Category, "IndicatorText", ThemeResourceKeyType.BackgroundColor);
        /// <summary>
        /// Uses the same name "IndicatorText" as the key above, but with ForegroundColor, so the
        /// two keys read the two values of one theme entry.
        /// </summary>
        public static readonly ThemeResourceKey Indicator = new ThemeResourceKey(Category, "IndicatorText", ThemeResourceKeyType.ForegroundColor);
        public static readonly ThemeResourceKey IndicatorTextHovered = new ThemeResourceKey(Category, "IndicatorTextHovered", ThemeResourceKeyType.BackgroundColor);
        public static readonly ThemeResourceKey IndicatorTextSelected = new ThemeResourceKey(Category, "IndicatorTextSelected", ThemeResourceKeyType.BackgroundColor);
        public static readonly ThemeResourceKey IndicatorTextDisabled = new ThemeResourceKey(Category, "IndicatorTextDisabled", ThemeResourceKeyType.BackgroundColor);
        public static readonly ThemeResourceKey IndicatorSeparator = new ThemeResourceKey(Category, "IndicatorSeparator", ThemeResourceKeyType.BackgroundColor);
    }
}
