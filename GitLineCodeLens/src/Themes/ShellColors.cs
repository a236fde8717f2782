/*
 * Defines three theme resource keys under one shell color category GUID, each reading the
 * ForegroundColor value of the named entry.
 */
namespace GitLineCodeLens.Themes
{
    using System;
    using Microsoft.VisualStudio.Shell;

    internal class ShellColors
    {
        public static readonly Guid Category = new Guid("73708ded-2d56-4aad-b8eb-73b20d3f4bff");

        public static readonly ThemeResourceKey SolidBackgroundFillTertiary = new ThemeResourceKey(Category, "SolidBackgroundFillTertiary", ThemeResourceKeyType.ForegroundColor);
        public static readonly ThemeResourceKey SurfaceStrokeFlyout = new ThemeResourceKey(Category, "SurfaceStrokeFlyout", ThemeResourceKeyType.ForegroundColor);
        public static readonly ThemeResourceKey ShadowFlyout = new ThemeResourceKey(Category, "ShadowFlyout", ThemeResourceKeyType.ForegroundColor);
    }
}
