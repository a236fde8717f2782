/*
 * Defines four theme resource keys for editor language items (keyword, number, comment and plain
 * text) under one category GUID. Each reads the BackgroundColor value of its entry.
 */
namespace GitLineCodeLens.Themes
{
    using System;
    using Microsoft.VisualStudio.Shell;

    internal class TextEditorLanguageServiceItemsColors
    {
        public static readonly Guid Category = new Guid("e0187991-b458-4f7e-8ca9-42c9a573b56c");

        public static readonly ThemeResourceKey Keyword = new ThemeResourceKey(Category, "Keyword", ThemeResourceKeyType.BackgroundColor);
        public static readonly ThemeResourceKey Number = new ThemeResourceKey(Category, "Number", ThemeResourceKeyType.BackgroundColor);
        public static readonly ThemeResourceKey Comment = new ThemeResourceKey(Category, "Comment", ThemeResourceKeyType.BackgroundColor);
        public static readonly ThemeResourceKey Text = new ThemeResourceKey(Category, "Text", ThemeResourceKeyType.BackgroundColor);
    }
}
