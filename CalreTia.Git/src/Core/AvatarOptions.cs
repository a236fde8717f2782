namespace CalreTia.Git.Core;

/// <summary>
/// 头像选项
/// </summary>
public class AvatarOptions
{
    /// <summary>
    /// 远程存储库URL
    /// </summary>
    public string? RemoteUrl { get; set; }

    /// <summary>
    /// 缓存存储位置
    /// </summary>
    public string? CachePath { get; set; }

    /// <summary>
    /// 自定义头像源
    /// </summary>
    public string? CustomAvatarSource { get; set; }
}
