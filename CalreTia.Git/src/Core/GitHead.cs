/*
 * Holds head state (commit SHA, branch name, author and message), set only within the assembly.
 */
namespace CalreTia.Git.Core
{
    public class GitHead
    {
        public string? CommitSHA { get; internal set; }

        public string? BranchName { get; internal set; }

        public GitSignature? Author { get; internal set; }

        public string? Message { get; internal set; }
    }
}
