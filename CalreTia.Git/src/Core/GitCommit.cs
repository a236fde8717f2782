/*
 * Represents a commit whose summary, SHA and file name are set inside the assembly, while its full
 * message is fetched from the repository only on first access and then cached.
 */
using System;

namespace CalreTia.Git.Core
{
    public class GitCommit
    {
        private readonly IGitRepository _repository;
        private readonly Lazy<string> _message;

        public GitCommit(IGitRepository repository)
        {
            _repository = repository;
            // The true flag makes concurrent first reads call GetMessage only once; SHA must be
            // set before Message is first read, because that SHA is what gets passed to the
            // repository.
            _message = new Lazy<string>(GetMessage, true);
        }

        private string GetMessage()
        {
            return _repository.GetMessage(SHA);
        }

        /// <summary>
        /// 摘要
        /// </summary>
        public string Summary { get; internal set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string Message => _message.Value;

        /// <summary>
        /// 提交SHA
        /// </summary>
        public string SHA { get; internal set; }

        public string FileName { get; internal set; }
    }
}
