/*
 * Builds a throwaway git repository for tests by driving the git command line. The constructor
 * makes a unique folder under the temp directory and runs init with a main branch. Git runs any
 * command in that folder, returning trimmed output or throwing on a non-zero exit, and Write and
 * Commit build on it to stage and commit files. Dispose removes the folder tree after clearing
 * file attributes.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CalreTia.Git.Tests;

/// <summary>
/// A small repository made with the git command line in a temporary folder, deleted on Dispose.
/// </summary>
internal sealed class TempRepository : IDisposable
{
    public string Root { get; }

    public TempRepository()
    {
        // The "N" GUID format gives 32 hex digits with no hyphens, so every instance gets its own
        // folder and tests never share a repository.
        Root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "calretia-git-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Root);
        Git("init", "-q", "-b", "main");
    }

    public string Path(string name) => System.IO.Path.Combine(Root, name);

    public string Git(params string[] args)
    {
        var info = new ProcessStartInfo("git") { WorkingDirectory = Root, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args) info.ArgumentList.Add(arg);
        using var process = Process.Start(info)!;
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0) throw new InvalidOperationException($"git {string.Join(" ", args)}: {error}");
        // Only trailing newlines are trimmed, so rev-parse HEAD comes back as the bare
        // 40-character SHA.
        return output.TrimEnd('\n');
    }

    public void Write(string name, string text) => File.WriteAllText(Path(name), text);

    /// <summary>Commits everything under the given identity and returns the new commit's SHA.</summary>
    public string Commit(string message, string name = "Alice", string email = "alice@example.com")
    {
        Git("add", "-A");
        // The identity is passed with -c for this one command, so committing works without any
        // user configuration on the machine.
        Git("-c", "user.name=" + name, "-c", "user.email=" + email, "commit", "-q", "-m", message);
        return Git("rev-parse", "HEAD");
    }

    public void Dispose()
    {
        // Read-only files, such as git's object files, would make the recursive Delete throw, so
        // every attribute is reset first.
        foreach (var file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
            File.SetAttributes(file, FileAttributes.Normal);
        Directory.Delete(Root, true);
    }
}
