using System.Collections.Generic;
using System.Text;

namespace CalreTia.Git.Core
{
    /// <summary>
    /// 文件状态
    /// </summary>
    public enum GitFileStatus
    {
        /// <summary>
        /// "未修改"
        /// </summary>
        Unmodified,
        /// <summary>
        /// "已修改"
        /// </summary>
        Modified,
        /// <summary>
        /// "已添加"
        /// </summary>
        Added,
        /// <summary>
        /// "已删除"
        /// </summary>
        Deleted,
        /// <summary>
        /// "已重命名"
        /// </summary>
        Renamed,
        /// <summary>
        /// "已复制"
        /// </summary>
        Copied,
        /// <summary>
        /// "更新但未合并"
        /// </summary>
        UpdatedButUnmerged,
        /// <summary>
        /// "未跟踪"
        /// </summary>
        Untracked,
        /// <summary>
        /// "已忽略"
        /// </summary>
        Ignored,
        /// <summary>
        /// Status that could not be read.
        /// </summary>
        Unknown,
        /// <summary>
        /// The repository has no commit yet.
        /// </summary>
        NoHead
    }

    /// <summary>
    /// Operations on one repository; Blame returns null when it cannot produce hunks.
    /// </summary>
    public interface IGitRepository
    {
        List<GitLineHunk>? Blame(string path, bool ignoreTrimWhiteSpace = false);

        GitFileStatus GetStatus(string path);

        List<GitLineHunk>? Blame(string path, int line, int length, string sha, bool ignoreTrimWhiteSpace = false);

        GitConfig Config { get; }

        GitHead Head { get; }

        string? GetMessage(string sha);

        string RemoteUrl { get; }

        string? RootPath { get; }

        string? GetContent(string path, string? sha, Encoding? encoding = null);

        bool IsRepository(string path);

        string GetFullname(string filePath);

        /// <summary>
        /// 刷新缓存
        /// </summary>
        void Refresh();
    }
}
