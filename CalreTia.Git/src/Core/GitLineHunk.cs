namespace CalreTia.Git.Core
{
    /// <summary>
    /// Represents a contiguous section of lines in a file.
    /// </summary>
    public class GitLineHunk
    {
        /// <summary>
        /// Author signature.
        /// </summary>
        public GitSignature? Author { get; internal set; }

        /// <summary>
        /// Committer signature, which may differ from the author.
        /// </summary>
        public GitSignature? Committer { get; internal set; }

        /// <summary>
        /// Line numbers for the hunk; InitLineNumber and LineNumber are set separately by the
        /// parser.
        /// </summary>
        public int InitLineNumber { get; internal set; }

        public int LineNumber { get; internal set; }

        public GitCommit? Commit { get; internal set; }

        public GitCommit? Previous { get; internal set; }
    }
}
