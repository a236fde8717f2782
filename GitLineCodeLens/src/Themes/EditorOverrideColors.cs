/*
 * Defines nine theme resource keys for popup colors under one category GUID. Every key asks for
 * ForegroundColor, even PopupBackground and PopupShadow, because the type picks which value of the
 * theme entry is read, not where the color is used.
 */
namespace GitLineCodeLens.Themes
{
    using System;
    using Microsoft.VisualStudio.Shell;

    internal class EditorOverrideColors
    {
        public static readonly Guid Category = new Guid("656339d7-0e39-43e2-98aa-becc3f87ffa5");

        /// <summary>
        /// Renaming any of these strings changes which theme entry is looked up; the name must
        /// match the entry exactly.
        /// </summary>
        public static readonly ThemeResourceKey PopupBackground = new ThemeResourceKey(Category, "PopupBackground", ThemeResourceKeyType.ForegroundColor);
        public static readonly ThemeResourceKey PopupBorder = new ThemeResourceKey(Category, "PopupBorder", ThemeResourceKeyType.ForegroundColor);
        public static readonly ThemeResourceKey PopupLink = new ThemeResourceKey(Category, "PopupLink", ThemeResourceKeyType.ForegroundColor);
        public static readonly ThemeResourceKey PopupHyperlink = new ThemeResourceKey(Category, "PopupHyperlink", ThemeResourceKeyType.ForegroundColor);
        public static readonly ThemeResourceKey PopupSelectedBackground = new ThemeResourceKey(Category, "PopupSelectedBackground", ThemeResourceKeyType.ForegroundColor);
        public static readonly ThemeResourceKey PopupSelectedText = new ThemeResourceKey(Category, "PopupSelectedText", ThemeResourceKeyType.ForegroundColor);
        public static readonly ThemeResourceKey PopupShadow = new ThemeResourceKey(Category, "PopupShadow", ThemeResourceKeyType.ForegroundColor);
        public static readonly ThemeResourceKey PopupSubtleText = new ThemeResourceKey(Category, "PopupSubtleText", ThemeResourceKeyType.ForegroundColor);
        public static readonly ThemeResourceKey PopupText = new ThemeResourceKey(Category, "PopupText", ThemeResourceKeyType.ForegroundColor);
    }
}
