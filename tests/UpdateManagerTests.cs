/*
 * Runs the update flow against a local StaticServer that serves a temporary folder holding
 * VersionConfig.xml and one zip package. On passes the server's port, and optionally a data path,
 * to the TestHost as settings; one test also sets the current version. The tests then wait on UI
 * state or on log output to follow listing, download, install, ignore, manual check and error
 * paths. Each test deletes its temporary folders after the host and the server have been disposed.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UpdateManagerTests
{
    private const string Versions = "UpdateWindow/Versions";

    /// <summary>The served folder: VersionConfig.xml with older, equal, newer and other-software versions, and the 1.1.0 zip.</summary>
    private static string Served()
    {
        // Each call creates its own temp root. The url attributes in the XML are relative to this
        // root and match the Static/DownloadPage/Softwares layout.
        string root = Directory.CreateTempSubdirectory("update-www-").FullName;
        string softwares = Directory.CreateDirectory(Path.Combine(root, "Static", "DownloadPage", "Softwares")).FullName;
        // Per the summary, 0.9.0 is older and 1.0.0 equal to the running version, and 2.0.0
        // belongs to another type, so only the 1.1.0 entry should be listed. Only its zip is
        // written to disk.
        File.WriteAllText(Path.Combine(softwares, "VersionConfig.xml"), "<Root>" +
            "<Version type=\"CourseEditor\" id=\"0.9.0\" url=\"Static/DownloadPage/Softwares/old.zip\">old</Version>" +
            "<Version type=\"CourseEditor\" id=\"1.0.0\" url=\"Static/DownloadPage/Softwares/same.zip\">same</Version>" +
            "<Version type=\"CourseEditor\" id=\"1.1.0\" url=\"Static/DownloadPage/Softwares/CourseEditor_1.1.0.zip\">fixes</Version>" +
            "<Version type=\"Other\" id=\"2.0.0\" url=\"Static/DownloadPage/Softwares/other.zip\">other</Version></Root>");
        using (ZipArchive zip = ZipFile.Open(Path.Combine(softwares, "CourseEditor_1.1.0.zip"), ZipArchiveMode.Create))
        using (StreamWriter entry = new StreamWriter(zip.CreateEntry("CourseEditor_Data/new.txt").Open()))
        {
            entry.Write(new string('x', 20000));
        }
        return root;
    }

    /// <summary>
    /// Returns a new settings map with serverPort, adding dataPath only when one is passed.
    /// </summary>
    private static Dictionary<string, string> On(StaticServer server, string dataPath = null)
    {
        Dictionary<string, string> settings = new Dictionary<string, string> { ["serverPort"] = server.Port.ToString() };
        if (dataPath != null)
        {
            settings["dataPath"] = dataPath;
        }
        return settings;
    }

    [Fact]
    public void StartListsTheNewerVersionWhichDownloadsInstallsAndQuits()
    {
        string root = Served();
        using (StaticServer server = new StaticServer(root))
        using (TestHost host = new TestHost(On(server)))
        {
            // Waits until a version item's download button exists and is active; the ?. covers the
            // time before the list has been built.
            host.WaitUntil(() => Commands.Resolve(Versions + "/VersionItem/Title/DownloadBtn")?.activeSelf == true);
            // Exactly one child means the older, equal and other-type entries were all filtered
            // out.
            Assert.Equal(1, Commands.Resolve(Versions).transform.childCount);
            Assert.Contains("IDText \"1.1.0\"", host.Run("show UpdateWindow"));

            // The label is captured before the click; once the install button appears, it must
            // read 100%.
            Text percent = Commands.Resolve(Versions + "/VersionItem/Title/DownloadBtn/Text").GetComponent<Text>();
            host.Run("click " + Versions + "/VersionItem/Title/DownloadBtn");
            host.WaitUntil(() => Commands.Resolve(Versions + "/VersionItem/Title/InstallBtn").activeSelf);
            Assert.Equal("100%", percent.text);

            // Install waits for a confirmation; OK opens 1.1.0.bat under App/Update and sets the
            // quit flag. By then the zip is unpacked into Update/CourseEditor, and the batch text
            // names that folder.
            host.Run("click " + Versions + "/VersionItem/Title/InstallBtn");
            host.WaitUntil(() => Commands.Resolve("Msg/Window").activeSelf);
            Assert.Contains("是否立刻安装？", host.Run("show Msg"));
            string update = host.PathOf("App/Update");
            Assert.Contains("OpenURL " + Path.Combine(update, "1.1.0.bat"), host.Run("click Msg/Window/OkBtn"));
            Assert.True(PlayerLoop.quitting);
            Assert.True(File.Exists(Path.Combine(update, "CourseEditor", "CourseEditor_Data", "new.txt")));
            Assert.Contains(Path.Combine(update, "CourseEditor"), File.ReadAllText(Path.Combine(update, "1.1.0.bat")));
        }
        Directory.Delete(root, true);
    }

    [Fact]
    public void IgnoredVersionIsSkippedOnTheNextStartButTheManualCheckListsIt()
    {
        string root = Served();
        // Both hosts get the same dataPath, nested as CourseEditor/CourseEditor_Data in a temp
        // folder; the cleanup below goes two levels up to remove it.
        string dataPath = Directory.CreateDirectory(Path.Combine(Directory.CreateTempSubdirectory("update-app-").FullName, "CourseEditor", "CourseEditor_Data")).FullName;
        using (StaticServer server = new StaticServer(root))
        {
            using (TestHost host = new TestHost(On(server, dataPath)))
            {
                host.WaitUntil(() => Commands.Resolve(Versions).transform.childCount == 1);
                Assert.Contains("UpdateWindow is hidden", host.Run("click UpdateWindow/IgnoreBtn", "show UpdateWindow"));
            }
            using (TestHost host = new TestHost(On(server, dataPath)))
            {
                // Polls the log for the response line to know that the start check finished, then
                // expects an empty list and a hidden window, since 1.1.0 was ignored.
                host.WaitUntil(() => host.Output.Contains("uwr.downloadHandler.text:"));
                Assert.Equal(0, Commands.Resolve(Versions).transform.childCount);
                Assert.Contains("UpdateWindow is hidden", host.Run("show UpdateWindow"));

                Button check = Commands.Resolve("Menu/CheckUpdateBtn").GetComponent<Button>();
                host.Run("click Menu/CheckUpdateBtn");
                // The button stays non-interactive while the manual check runs, and the manual
                // check lists the ignored 1.1.0 again once it is re-enabled.
                Assert.False(check.interactable);
                host.WaitUntil(() => check.interactable);
                Assert.Contains("IDText \"1.1.0\"", host.Run("show UpdateWindow"));
                // NextTime hides the window, and after a second manual check Close hides it too.
                Assert.Contains("UpdateWindow is hidden", host.Run("click UpdateWindow/NextTimeBtn", "show UpdateWindow"));
                Assert.Contains("UpdateWindow is hidden", host.Run("click Menu/CheckUpdateBtn", "click UpdateWindow/CloseBtn", "show UpdateWindow"));
            }
        }
        Directory.Delete(root, true);
        Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(dataPath)), true);
    }

    [Fact]
    public void ManualCheckTipsWhenNothingIsNewerAndAnUnreachableServerListsNothing()
    {
        string root = Served();
        using (StaticServer server = new StaticServer(root))
        using (TestHost host = new TestHost(new Dictionary<string, string> { ["serverPort"] = server.Port.ToString(), ["curVersionID"] = "1.1.0" }))
        {
            Button check = Commands.Resolve("Menu/CheckUpdateBtn").GetComponent<Button>();
            host.Run("click Menu/CheckUpdateBtn");
            host.WaitUntil(() => check.interactable);
            Assert.Contains("\"没有更新的版本，有了一定第一时间通知你。\"", host.Run("show Tips"));
            Assert.Equal(0, Commands.Resolve(Versions).transform.childCount);
        }
        // This host has no serverPort setting; the test waits for the load-error log line, then
        // expects no items and a hidden window.
        using (TestHost host = new TestHost())
        {
            host.WaitUntil(() => host.Output.Contains("远程文件加载错误："));
            Assert.Equal(0, Commands.Resolve(Versions).transform.childCount);
            Assert.Contains("UpdateWindow is hidden", host.Run("show UpdateWindow"));
        }
        Directory.Delete(root, true);
    }

    [Fact]
    public void ADownloadWhosePackageIsGoneFromTheServerCanBeClickedAgain()
    {
        string root = Served();
        // With the zip removed, the listed download fails; the button must become interactive
        // again and show its download label.
        File.Delete(Path.Combine(root, "Static", "DownloadPage", "Softwares", "CourseEditor_1.1.0.zip"));
        using (StaticServer server = new StaticServer(root))
        using (TestHost host = new TestHost(On(server)))
        {
            host.WaitUntil(() => Commands.Resolve(Versions + "/VersionItem/Title/DownloadBtn")?.activeSelf == true);
            Button download = Commands.Resolve(Versions + "/VersionItem/Title/DownloadBtn").GetComponent<Button>();
            host.Run("click " + Versions + "/VersionItem/Title/DownloadBtn");
            host.WaitUntil(() => download.interactable);
            Assert.Equal("下载", download.transform.Find("Text").GetComponent<Text>().text);
        }
        Directory.Delete(root, true);
    }
}
