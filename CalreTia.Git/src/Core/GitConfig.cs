/*
 * Holds a Git user name and email, set only within the assembly.
 */
namespace CalreTia.Git.Core
{
    public class GitConfig
    {
        public string? UserName { get; internal set; }

        public string? UserEmail { get; internal set; }
    }
}
