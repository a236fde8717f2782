/*
 * Exercises HunkDetailCache, which stores a detail item per hunk. Update sets an item's content,
 * and UpdatePrev links that item to the hunks from before its commit. Earlier lines from a single
 * commit give one previous item. Lines from several commits are grouped per commit into PrevHunks.
 * In both cases the earlier items point back through NextItem.
 */
using System.Linq;
using CalreTia.Git.Core;
using GitLineCodeLens.Controls;
using Xunit;

namespace GitLineCodeLens.Tests;

/// <summary>
/// The popup's history: the current hunk, the hunks before it and the way back.
/// </summary>
public class HunkDetailCacheTests
{
    private static GitLineHunk Hunk(string sha) => new GitLineHunk { Commit = new GitCommit(null) { SHA = sha } };

    [Fact]
    public void UpdatePrev_WithOneCommit_GivesOnePreviousItemWithTheWholeContent()
    {
        var cache = new HunkDetailCache();
        var current = Hunk("c3");
        cache.Update(current, "new line");
        var item = cache.Get(current);
        Assert.False(item.HasPrev);
        Assert.False(item.HasNext);

        // Two hunks of the same commit count as one commit, so this takes the single-previous
        // path.
        var earlier = new[] { Hunk("c2"), Hunk("c2") };
        cache.UpdatePrev(item, earlier, "old 1\nold 2");

        Assert.True(item.HasPrev);
        Assert.False(item.HasManyPrev);
        var previous = cache.Get(earlier[0]);
        Assert.True(previous.HasNext);
        Assert.Same(item, previous.NextItem);
        Assert.Equal("old 1\nold 2", cache.GetPrevContent(item));
    }

    [Fact]
    public void UpdatePrev_WithSeveralCommits_GroupsTheLinesByCommit()
    {
        var cache = new HunkDetailCache();
        var current = Hunk("c3");
        cache.Update(current, "new 1\nnew 2\nnew 3");
        var item = cache.Get(current);
        var a1 = Hunk("a");
        var a2 = Hunk("a");
        var b = Hunk("b");

        cache.UpdatePrev(item, new[] { a1, a2, b }, "l1\nl2\nl3");

        Assert.True(item.HasManyPrev);
        Assert.False(item.HasPrev);
        // Lines in a row from commit a merge into one group of two lines, and b keeps the third
        // line alone.
        Assert.Equal(new[] { "l1\nl2", "l3" }, item.PrevHunks.Select(p => p.Content));
        Assert.Equal(new[] { 2, 1 }, item.PrevHunks.Select(p => p.LineCount));
        Assert.Same(item, cache.Get(b).NextItem);
        Assert.Equal("l1\nl2\nl3", cache.GetPrevContent(item));

        // After Update on another hunk, the item cached for c3 is no longer returned.
        cache.Update(b, "l3");
        Assert.Null(cache.Get(current));
    }
}
