/*
 * Tests the plugin window and FileDownloader against a StaticServer that serves a package list and
 * two packages built from seeded random bytes, so contents compare exactly. Window tests pass the
 * server's port as serverPort so the host can reach the list. Rows are read back from the scene
 * through Rows. Files placed under the host's StreamingAssets/ISVRProjects folder set up the
 * expected LocalBtn or RemoteBtn rows and download percentages. The FileDownloader tests start its
 * coroutines on a new scene object and pump frames through WaitUntil until their callbacks have
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PluginWindowTests
{
    /// <summary>
    /// The Random is seeded with the count, so each array holds the same bytes on every run.
    /// </summary>
    private static readonly byte[] beta = Bytes(5000);
    private static readonly byte[] delta = Bytes(300);

    private static byte[] Bytes(int count)
    {
        byte[] data = new byte[count];
        new System.Random(count).NextBytes(data);
        return data;
    }

    /// <summary>The served folder: Config.txt (CRLF, one after each line) names Beta.unitypackage and Delta.zip.</summary>
    private static string Served()
    {
        // Each call makes a new temp root, which the test deletes after its using blocks have
        // closed the server.
        string root = Directory.CreateTempSubdirectory("plugins-www-").FullName;
        string projects = Directory.CreateDirectory(Path.Combine(root, "Static", "ISVRProjects")).FullName;
        File.WriteAllText(Path.Combine(projects, "Config.txt"), "Beta.unitypackage\r\nDelta.zip\r\n");
        File.WriteAllBytes(Path.Combine(projects, "Beta.unitypackage"), beta);
        File.WriteAllBytes(Path.Combine(projects, "Delta.zip"), delta);
        return root;
    }

    /// <summary>Each row: the button that shows, its name and its slider's text when the slider shows.</summary>
    private static string Rows()
    {
        // For each row, the LocalBtn is read if it is active, otherwise the RemoteBtn. The slider
        // text is appended only while the slider shows, giving for example "RemoteBtn Beta 40%".
        Transform content = Commands.Resolve("PluginWindow/PrjScrollView/Content").transform;
        List<string> rows = new List<string>();
        for (int i = 0; i < content.childCount; i++)
        {
            Transform b = content.GetChild(i).Find("LocalBtn");
            b = b.gameObject.activeSelf ? b : content.GetChild(i).Find("RemoteBtn");
            Transform slider = b.Find("Slider");
            rows.Add(b.name + " " + b.Find("Text").GetComponent<Text>().text + (slider.gameObject.activeSelf ? " " + slider.GetComponentInChildren<Text>().text : ""));
        }
        return string.Join("|", rows);
    }

    [Fact]
    public void ListsDownloadsResumesExportsAndRemovesPackages()
    {
        string root = Served();
        using (StaticServer server = new StaticServer(root))
        using (TestHost host = new TestHost(new Dictionary<string, string> { ["serverPort"] = server.Port.ToString() }))
        {
            string local = Directory.CreateDirectory(host.PathOf("App/CourseEditor/CourseEditor_Data/StreamingAssets/ISVRProjects")).FullName;
            // 2000 of Beta's 5000 bytes are present, so the Beta row is expected as a remote row
            // at 2000/5000 = 40%.
            File.WriteAllBytes(Path.Combine(local, "Beta.unitypackage"), beta[..2000]);
            File.WriteAllBytes(Path.Combine(local, "Delta.zip"), delta);
            // Gamma.zip is not in the served list, yet it is expected to get a local row;
            // notes.txt is expected to get none, which gives three rows.
            File.WriteAllText(Path.Combine(local, "Gamma.zip"), "gamma");
            File.WriteAllText(Path.Combine(local, "notes.txt"), "not a package");

            host.Run("click Menu/PluginBtn");
            // The list fills in over frames, so the test waits for three rows before reading them.
            host.WaitUntil(() => Commands.Resolve("PluginWindow/PrjScrollView/Content").transform.childCount == 3);
            Assert.Equal("RemoteBtn Beta 40%|LocalBtn Delta|LocalBtn Gamma", Rows());

            // The percent label is looked up before the click and read after it, once the row has
            // switched to LocalBtn.
            Text percent = Commands.Resolve("PluginWindow/PrjScrollView/Content/Package/RemoteBtn/Slider/Text").GetComponent<Text>();
            host.Run("click PluginWindow/PrjScrollView/Content/Package/RemoteBtn");
            // Clicking the remote button completes the download, and the row turns into a LocalBtn
            // row.
            host.WaitUntil(() => Rows().StartsWith("LocalBtn Beta|"));
            Assert.Equal("100%", percent.text);
            // The finished file must equal the served bytes exactly.
            Assert.Equal(beta, File.ReadAllBytes(Path.Combine(local, "Beta.unitypackage")));

            string target = Directory.CreateDirectory(host.PathOf("Export")).FullName;
            // Package[1] is the Delta row; its LocalBtn exports to the chosen folder, and the test
            // waits for the printed OpenURL of that folder.
            host.Run("click PluginWindow/PrjScrollView/Content/Package[1]/LocalBtn", "choose " + target);
            host.WaitUntil(() => host.Output.Contains("OpenURL " + target));
            Assert.Equal(delta, File.ReadAllBytes(Path.Combine(target, "Delta.zip")));
            // A second export to the same folder is expected to show a same-name tip.
            host.Run("click PluginWindow/PrjScrollView/Content/Package[1]/LocalBtn", "choose " + target);
            Assert.Contains("\"已存在同名文件\"", host.Run("show Tips"));

            // Package[2] is the Gamma row; RemoveBtn asks for confirmation, and OK deletes the
            // file and its row.
            host.Run("click PluginWindow/PrjScrollView/Content/Package[2]/LocalBtn/RemoveBtn");
            Assert.Contains("\"确定删除该文件么？\"", host.Run("show Msg"));
            host.Run("click Msg/Window/OkBtn");
            Assert.False(File.Exists(Path.Combine(local, "Gamma.zip")));
            Assert.Equal("LocalBtn Beta|LocalBtn Delta", Rows());
        }
        Directory.Delete(root, true);
    }

    [Fact]
    public void ResumedDownloadAppendsOnlyTheMissingBytesAndAFullFileIsNotFetchedAgain()
    {
        string root = Served();
        using (StaticServer server = new StaticServer(root))
        using (TestHost host = new TestHost())
        {
            FileDownloader downloader = Scene.Go("Downloader", null).AddComponent<FileDownloader>();
            string path = host.PathOf("Beta.unitypackage");
            // 1000 of 5000 bytes are already present, so each progress report should lie between
            // 1000/5000 = 0.2 and 1.
            File.WriteAllBytes(path, beta[..1000]);
            List<float> progress = new List<float>();
            int done = 0;
            downloader.StartCoroutine(downloader.DownLoadRemotePackage(server.Url("Static/ISVRProjects/Beta.unitypackage"), path, () => done++, progress.Add));
            host.WaitUntil(() => done == 1);
            Assert.Equal(beta, File.ReadAllBytes(path));
            Assert.All(progress, p => Assert.InRange(p, 0.2f, 1f));

            // A second run on the now complete file must still call the done callback and leave
            // the bytes unchanged.
            downloader.StartCoroutine(downloader.DownLoadRemotePackage(server.Url("Static/ISVRProjects/Beta.unitypackage"), path, () => done++, progress.Add));
            host.WaitUntil(() => done == 2);
            Assert.Equal(beta, File.ReadAllBytes(path));
        }
        Directory.Delete(root, true);
    }

    [Fact]
    public void CheckReportsAFullLocalFileCompleteAPartOneItsShareAndNoneOrNoServerZero()
    {
        string root = Served();
        using (StaticServer server = new StaticServer(root))
        using (TestHost host = new TestHost())
        {
            FileDownloader downloader = Scene.Go("Downloader", null).AddComponent<FileDownloader>();
            File.WriteAllBytes(host.PathOf("full"), beta);
            // 1250 of 5000 bytes, so the check should report 0.25.
            File.WriteAllBytes(host.PathOf("part"), beta[..1250]);
            Dictionary<string, float> results = new Dictionary<string, float>();
            foreach (string name in new[] { "full", "part", "none" })
            {
                // Each lambda writes under its own name, because a C# foreach variable is fresh on
                // each iteration.
                downloader.StartCoroutine(downloader.CheckUnloadedRemotePackage(server.Url("Static/ISVRProjects/Beta.unitypackage"), host.PathOf(name), null, (f, path, ui) => results[name] = f));
            }
            // Port 1 on loopback is the host's default unreachable server, and the check is
            // expected to report 0 for it.
            downloader.StartCoroutine(downloader.CheckUnloadedRemotePackage("http://127.0.0.1:1/Beta.unitypackage", host.PathOf("full"), null, (f, path, ui) => results["down"] = f));
            // All four checks run at once as coroutines, so the test waits until every callback
            // has stored a result.
            host.WaitUntil(() => results.Count == 4);
            Assert.Equal(new[] { 1f, 0.25f, 0f, 0f }, new[] { results["full"], results["part"], results["none"], results["down"] });
        }
        Directory.Delete(root, true);
    }

    [Fact]
    public void AListTheServerDoesNotHaveGivesNoRemoteRow()
    {
        string root = Served();
        using (StaticServer server = new StaticServer(root))
        using (TestHost host = new TestHost(new Dictionary<string, string> { ["serverPort"] = server.Port.ToString(), ["isvrPrjConfigPath"] = "Static/Missing/Config.txt" }))
        {
            string local = Directory.CreateDirectory(host.PathOf("App/CourseEditor/CourseEditor_Data/StreamingAssets/ISVRProjects")).FullName;
            File.WriteAllText(Path.Combine(local, "Gamma.zip"), "gamma");

            host.Run("click Menu/PluginBtn");
            host.WaitUntil(() => Commands.Resolve("PluginWindow/PrjScrollView/Content").transform.childCount > 0);
            // Waiting a little longer gives any late remote row time to appear before the rows are
            // read.
            host.Run("wait 0.5");
            Assert.Equal("LocalBtn Gamma", Rows());
        }
        Directory.Delete(root, true);
    }
}
