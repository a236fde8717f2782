// Prints the blame of a file, one line per line:
//   dotnet run --project examples/Blame -- <file> [--libgit2]
using System;
using System.IO;
using System.Linq;
using CalreTia.Git;

var file = args.FirstOrDefault(a => !a.StartsWith("--"));
if (file is null)
{
    Console.Error.WriteLine("usage: Blame <file> [--libgit2]");
    return 2;
}
file = Path.GetFullPath(file);
var useGit = !args.Contains("--libgit2");

// The repository is found and cached the way the extension asks for it.
var repository = GitRepositoryManager.Instance.GetRepository(file, useGit);
var hunks = repository?.Blame(repository.GetFullname(file));
if (hunks is null)
{
    Console.Error.WriteLine($"{file} is not a committed file of a Git repository.");
    return 1;
}
foreach (var hunk in hunks)
{
    Console.WriteLine($"{hunk.LineNumber,5} {hunk.Commit?.SHA?.Substring(0, 8)} {hunk.Author?.Name} {hunk.Author?.When:yyyy-MM-dd HH:mm} {hunk.Commit?.Summary}");
}
return 0;
