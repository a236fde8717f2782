/*
 * Checks the text shown for blame hunks. TextFormat fills placeholders in a format string, and
 * Utilities.GetAge turns a time into a relative phrase for each band. MarkdownParser.ParseCode
 * removes code-span backticks and backslash escapes line by line.
 */
using System;
using CalreTia.Git.Core;
using GitLineCodeLens.Core;
using Xunit;

namespace GitLineCodeLens.Tests;

/// <summary>
/// The text of the lens and the margin: placeholders, ages and the summary's code spans.
/// </summary>
public class FormatTests
{
    /// <summary>
    /// Forty hex characters, the length of a full commit id, which {Id} puts out whole.
    /// </summary>
    private const string Sha = "0123456789abcdef0123456789abcdef01234567";

    private static GitLineHunk Hunk(DateTimeOffset when, string summary) => new GitLineHunk
    {
        Author = new GitSignature { Name = "Alice", Email = "alice@example.com", When = when },
        Commit = new GitCommit(null) { SHA = Sha, Summary = summary },
    };

    [Fact]
    public void TextFormat_FillsEveryPlaceholderAndKeepsTheTextBetween()
    {
        var when = DateTimeOffset.Now.AddMinutes(-5).AddSeconds(-10);
        var hunk = Hunk(when, "Fix `parser` for \\*stars\\* and a long summary");

        var text = hunk.TextFormat("{Author}, {Age}: {Message|20} <{Email}> {Id} {Date}{Unknown}!", "bob@example.com");

        // The summary is unwrapped first to "Fix parser for *stars* and a long summary", and
        // {Message|20} then keeps its first 20 characters, "Fix parser for *star", adding "...".
        // {Unknown} vanishes, and {Date} uses local time in the G format.
        Assert.Equal($"Alice, 5 minutes ago: Fix parser for *star... <alice@example.com> {Sha} {when.LocalDateTime:G}!", text);
    }

    [Fact]
    public void TextFormat_ShowsTheCurrentUserAsYou_AndKeepsAShortMessageWhole()
    {
        var hunk = Hunk(DateTimeOffset.Now, "Short message");

        // {Author} becomes "You" only on an exact email match, since the differently cased address
        // keeps the name; a 13-character message is under the limit and gets no ellipsis.
        Assert.Equal("You: Short message", hunk.TextFormat("{Author}: {Message|20}", "alice@example.com"));
        Assert.Equal("Alice", hunk.TextFormat("{Author}", "Alice@example.com"));
        // A hunk without an author turns the whole format into an empty string, not just the
        // placeholder.
        Assert.Equal("", new GitLineHunk().TextFormat("by {Author}", "alice@example.com"));
    }

    [Fact]
    public void GetAge_GivesOneTextPerBand()
    {
        var now = DateTime.Now;
        Assert.Equal("10 seconds ago", Utilities.GetAge(now.AddSeconds(-10)));
        Assert.Equal("5 minutes ago", Utilities.GetAge(now.AddMinutes(-5).AddSeconds(-1)));
        Assert.Equal("3 hours ago", Utilities.GetAge(now.AddHours(-3).AddSeconds(-1)));
        // Today is only reached past 12 hours, so only in the afternoon.
        if (now.Hour >= 12)
            Assert.Equal("today", Utilities.GetAge(DateTime.Today));
        Assert.Equal("yesterday", Utilities.GetAge(DateTime.Today.AddDays(-1)));
        Assert.Equal("5 days ago", Utilities.GetAge(now.AddDays(-5)));
        Assert.Equal("3 months ago", Utilities.GetAge(now.AddMonths(-3)));
        Assert.Equal("2 years ago", Utilities.GetAge(now.AddYears(-2)));
        // Sixty years back is past the last band.
        Assert.Equal("long ago", Utilities.GetAge(now.AddYears(-60)));
    }

    [Fact]
    public void ParseCode_UnwrapsCodeSpansAndEscapesOnEveryLine()
    {
        // The double-backtick span keeps its inner single backtick, and the spaces inside "`
        // spaced `" are trimmed away.
        var text = MarkdownParser.ParseCode("Use `foo()` and ``a`b``\nescaped \\*star\\* and \\`tick\n` spaced ` end");

        Assert.Equal("Use foo() and a`b\nescaped *star* and `tick\nspaced end", text);
        // Whitespace-only input gives null rather than an empty string.
        Assert.Null(MarkdownParser.ParseCode("  "));
    }
}
