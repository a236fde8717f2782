/*
 * Exercises GitRepositoryManager's shared instance on throwaway repositories: finding a file's
 * root, handing out one cached object per repository for either backend, null outside any
 * repository, and a Refresh by root that an object already handed out sees.
 */
using System.IO;
using Xunit;

namespace CalreTia.Git.Tests;

public class GitRepositoryManagerTests
{
    [Fact]
    public void Discover_FindsTheRootOfAFile()
    {
        using var repo = new TempRepository();
        repo.Write("a.txt", "one\n");

        Assert.Equal(repo.Root, GitRepositoryManager.Instance.Discover(repo.Path("a.txt")));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void GetRepository_IsCachedPerRepository_AndNullOutsideOne(bool useGit)
    {
        using var repo = new TempRepository();
        Directory.CreateDirectory(repo.Path("sub"));
        repo.Write("a.txt", "one\n");
        repo.Write("sub/b.txt", "two\n");

        var first = GitRepositoryManager.Instance.GetRepository(repo.Path("a.txt"), useGit);
        var second = GitRepositoryManager.Instance.GetRepository(repo.Path("sub/b.txt"), useGit);

        Assert.NotNull(first);
        // Two files in different folders of one repository get the very same object.
        Assert.Same(first, second);
        Assert.IsType(useGit ? typeof(LocGitRepository) : typeof(Git2Repository), first);
        // A new temp folder outside the repository, deleted afterwards.
        var outside = Directory.CreateTempSubdirectory("calretia-none-");
        try
        {
            Assert.Null(GitRepositoryManager.Instance.GetRepository(outside.FullName, useGit));
        }
        finally
        {
            outside.Delete();
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Refresh_WithTheRoot_ShowsTheNewHead(bool useGit)
    {
        using var repo = new TempRepository();
        repo.Write("a.txt", "one\n");
        var first = repo.Commit("first");
        var repository = GitRepositoryManager.Instance.GetRepository(repo.Path("a.txt"), useGit);
        Assert.Equal(first, repository.Head.CommitSHA);

        repo.Write("a.txt", "two\n");
        var second = repo.Commit("second");
        // Without Refresh the cached object still reports the head it read first.
        Assert.Equal(first, repository.Head.CommitSHA);

        // Refresh takes the root path, and the same object then shows the second commit.
        GitRepositoryManager.Instance.Refresh(repo.Root);
        Assert.Equal(second, repository.Head.CommitSHA);
    }
}
