/*
 * Extracts a whole zip archive into a folder with DotNetZip and disposes the archive afterwards.
 */
using Ionic.Zip;

/// <summary>
/// 压缩包工具
/// </summary>
public static class Util_Zip
{
    /// <summary>
    /// 解压到目标文件夹，同名文件被覆盖
    /// </summary>
    public static void ExtractZip(string zipPath, string targetFolder)
    {
        using (ZipFile zip = ZipFile.Read(zipPath))
        {
            zip.ExtractAll(targetFolder, ExtractExistingFileAction.OverwriteSilently);
        }
    }
}
