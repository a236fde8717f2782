/*
 * Holds a name, email and timestamp with offset, set only inside the assembly.
 */
using System;

namespace CalreTia.Git.Core
{
    public class GitSignature
    {
        public string? Name { get; internal set; }

        public string? Email { get; internal set; }

        public DateTimeOffset When { get; internal set; }
    }
}
