/*
 * Runs each IGitRepository operation against real temporary repositories on both backends:
 * whole-file blame, blame of one line at an older commit and across a rename, file states, head,
 * config and remote, content and messages at a commit, plus two command-line-only cases for
 * option-like revisions and UTF-16 content.
 */
using System.IO;
using System.Linq;
using System.Text;
using CalreTia.Git.Core;
using Xunit;

namespace CalreTia.Git.Tests;

/// <summary>
/// Each job of IGitRepository on both backends: true is the git command line, false LibGit2Sharp.
/// </summary>
public class GitRepositoryTests
{
    private static IGitRepository Open(TempRepository repo, string file, bool useGit)
    {
        var repository = GitRepositoryManager.Instance.GetRepository(repo.Path(file), useGit);
        // Asserting the type makes sure each theory case really runs the backend it names.
        Assert.IsType(useGit ? typeof(LocGitRepository) : typeof(Git2Repository), repository);
        return repository;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Blame_WholeFile_GivesEachLinesCommitAndPrevious(bool useGit)
    {
        using var repo = new TempRepository();
        repo.Write("a.txt", "one\ntwo\nthree\n");
        var first = repo.Commit("add a");
        repo.Write("a.txt", "one\nTWO\nthree\n");
        var second = repo.Commit("change two", "Bob", "bob@example.com");
        var repository = Open(repo, "a.txt", useGit);

        // GetFullname turns the absolute path into the repository-relative name that Blame takes.
        var hunks = repository.Blame(repository.GetFullname(repo.Path("a.txt")));

        Assert.Equal(new[] { 1, 2, 3 }, hunks.Select(h => h.LineNumber));
        Assert.Equal(new[] { first, second, first }, hunks.Select(h => h.Commit.SHA));
        Assert.Equal("Bob", hunks[1].Author.Name);
        Assert.Equal("bob@example.com", hunks[1].Author.Email);
        Assert.Equal("bob@example.com", hunks[1].Committer.Email);
        Assert.Equal("alice@example.com", hunks[0].Author.Email);
        Assert.Equal("change two", hunks[1].Commit.Summary);
        // InitLineNumber is 2 too, since no line above it was added or removed.
        Assert.Equal(2, hunks[1].InitLineNumber);
        Assert.Equal(first, hunks[1].Previous.SHA);
        Assert.Equal("a.txt", hunks[1].Previous.FileName);
        Assert.Null(hunks[0].Previous);
        // The root commit's record carries a "boundary" line before its filename.
        Assert.Equal("a.txt", hunks[0].Commit.FileName);
        Assert.Equal("a.txt", hunks[1].Commit.FileName);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Blame_LineRangeAtPrevious_AsTheHistoryAsksIt(bool useGit)
    {
        using var repo = new TempRepository();
        repo.Write("a.txt", "one\ntwo\nthree\n");
        repo.Commit("add a");
        repo.Write("a.txt", "one\ndos\nthree\n");
        var middle = repo.Commit("two in spanish", "Bob", "bob@example.com");
        repo.Write("a.txt", "one\nTWO\nthree\n");
        repo.Commit("two in capitals");
        var repository = Open(repo, "a.txt", useGit);
        var hunk = repository.Blame("a.txt")[1];

        var previous = repository.Blame(hunk.Previous.FileName, 2, 1, hunk.Previous.SHA);

        var line = Assert.Single(previous);
        Assert.Equal(2, line.LineNumber);
        Assert.Equal(middle, line.Commit.SHA);
        Assert.Equal("Bob", line.Author.Name);
        // The middle commit has a parent of its own, so the walk can go on.
        Assert.NotNull(line.Previous);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void GetStatus_TellsEachStateOfAFile(bool useGit)
    {
        using var repo = new TempRepository();
        repo.Write(".gitignore", "*.log\n");
        repo.Write("a.txt", "one\n");
        repo.Write("edited.txt", "one\n");
        repo.Write("staged.txt", "one\n");
        repo.Write("gone.txt", "one\n");
        repo.Write("both.txt", "one\n");
        repo.Commit("add files");
        repo.Write("edited.txt", "two\n");
        repo.Write("staged.txt", "two\n");
        File.Delete(repo.Path("gone.txt"));
        repo.Write("added.txt", "new\n");
        repo.Write("both.txt", "two\n");
        // Staging splits the changed files: staged.txt is only in the index, both.txt is in the
        // index and edited again after, and added.txt is newly staged.
        repo.Git("add", "staged.txt", "added.txt", "both.txt");
        repo.Write("both.txt", "three\n");
        repo.Write("new.txt", "new\n");
        repo.Write("build.log", "log\n");
        var repository = Open(repo, "a.txt", useGit);

        Assert.Equal(GitFileStatus.Unmodified, repository.GetStatus("a.txt"));
        Assert.Equal(GitFileStatus.Modified, repository.GetStatus("edited.txt"));
        // A staged change reports Modified just like an unstaged one.
        Assert.Equal(GitFileStatus.Modified, repository.GetStatus("staged.txt"));
        // A change both staged and unstaged still reports a single Modified.
        Assert.Equal(GitFileStatus.Modified, repository.GetStatus("both.txt"));
        // Deleted from disk only, not staged.
        Assert.Equal(GitFileStatus.Deleted, repository.GetStatus("gone.txt"));
        Assert.Equal(GitFileStatus.Added, repository.GetStatus("added.txt"));
        Assert.Equal(GitFileStatus.Untracked, repository.GetStatus("new.txt"));
        // Matched by the *.log rule of the committed .gitignore.
        Assert.Equal(GitFileStatus.Ignored, repository.GetStatus("build.log"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void HeadConfigAndRemote_AreReadFromTheRepository(bool useGit)
    {
        using var repo = new TempRepository();
        repo.Git("config", "user.name", "Carol");
        repo.Git("config", "user.email", "carol@example.com");
        repo.Write("a.txt", "one\n");
        // The commit's author is given explicitly, so it differs from the configured user read
        // below.
        var sha = repo.Commit("first line\n\nbody", "Dave", "dave@example.com");
        var repository = Open(repo, "a.txt", useGit);

        Assert.Equal(sha, repository.Head.CommitSHA);
        // BranchName is the short name, not a full ref.
        Assert.Equal("main", repository.Head.BranchName);
        Assert.Equal("Dave", repository.Head.Author.Name);
        Assert.Equal("dave@example.com", repository.Head.Author.Email);
        // Message holds the whole message, body included; only trailing whitespace is trimmed.
        Assert.Equal("first line\n\nbody", repository.Head.Message.TrimEnd());
        Assert.Equal("Carol", repository.Config.UserName);
        Assert.Equal("carol@example.com", repository.Config.UserEmail);
        // With no remote the URL is an empty string, not null.
        Assert.Equal("", repository.RemoteUrl);

        repo.Git("remote", "add", "origin", "https://example.com/team/project.git");
        // The added remote is read here after Refresh.
        repository.Refresh();
        Assert.Equal("https://example.com/team/project.git", repository.RemoteUrl);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Head_IsNullBeforeTheFirstCommit(bool useGit)
    {
        using var repo = new TempRepository();
        repo.Write("a.txt", "one\n");
        var repository = Open(repo, "a.txt", useGit);

        // A repository with no commit yet reports a null Head.
        Assert.Null(repository.Head);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ContentMessageAndNames_AreReadAtACommit(bool useGit)
    {
        using var repo = new TempRepository();
        Directory.CreateDirectory(repo.Path("dir"));
        repo.Write("dir/a.txt", "one\ntwo\n");
        var first = repo.Commit("add a\n\nwith a body");
        repo.Write("dir/a.txt", "changed\n");
        repo.Commit("change a");
        var repository = Open(repo, "dir/a.txt", useGit);

        // Names use forward slashes, relative to the root.
        Assert.Equal("dir/a.txt", repository.GetFullname(repo.Path("dir/a.txt")));
        // Content is read as of the first commit, not from the working tree.
        Assert.Equal("one\ntwo", repository.GetContent("dir/a.txt", first).TrimEnd('\n'));
        // Single: after the rewrite the file's one line comes from the second commit.
        var commit = repository.Blame("dir/a.txt").Single().Commit;
        Assert.Equal("change a", commit.Message.TrimEnd());
        Assert.Equal("add a\n\nwith a body", repository.GetMessage(first).TrimEnd());
        Assert.True(repository.IsRepository(repo.Root));
        // Only the root counts as a repository, not a folder inside it.
        Assert.False(repository.IsRepository(repo.Path("dir")));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Blame_AfterARename_PreviousNamesTheOldFile(bool useGit)
    {
        using var repo = new TempRepository();
        repo.Write("old.txt", "alpha\nbeta\ngamma\ndelta\nepsilon\n");
        var first = repo.Commit("add old");
        // The rename and the edit land in one commit, so the changed third line must be traced
        // across the rename.
        repo.Git("mv", "old.txt", "new.txt");
        repo.Write("new.txt", "alpha\nbeta\nGAMMA\ndelta\nepsilon\n");
        repo.Commit("rename and change");
        var repository = Open(repo, "new.txt", useGit);

        var hunk = repository.Blame("new.txt")[2];

        Assert.Equal(first, hunk.Previous.SHA);
        // Previous names the file as it was called at that commit.
        Assert.Equal("old.txt", hunk.Previous.FileName);
    }

    [Fact]
    public void CommandLine_RefusesARevisionThatReadsAsAnOption()
    {
        using var repo = new TempRepository();
        repo.Write("a.txt", "one\n");
        repo.Commit("add a");
        var repository = Open(repo, "a.txt", true);

        // An option-like revision makes each call return null.
        Assert.Null(repository.Blame("a.txt", 1, 1, "--output=x"));
        Assert.Null(repository.GetContent("a.txt", "--output=x"));
        Assert.Null(repository.GetMessage("--output=x"));
        // No file named x appears, so the revision never reached git as an option.
        Assert.False(File.Exists(repo.Path("x")));
    }

    [Fact]
    public void CommandLine_GetContent_DecodesUtf16WithAByteOrderMark()
    {
        using var repo = new TempRepository();
        // Encoding.Unicode writes UTF-16 little-endian with a byte order mark.
        File.WriteAllText(repo.Path("wide.txt"), "héllo\nwörld\n", Encoding.Unicode);
        var sha = repo.Commit("add wide");
        var repository = Open(repo, "wide.txt", true);

        // Passing the same encoding lets the non-ASCII letters come back intact.
        Assert.Equal("héllo\nwörld", repository.GetContent("wide.txt", sha, Encoding.Unicode).TrimEnd('\n'));
    }
}
