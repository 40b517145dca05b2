/*
 * Drives the subject editor through scripted UI commands on a TestHost, then checks the saved
 * subject XML and the entries of the exported PC pack. Each test builds the same source tree with
 * MakeSrcs and creates a subject at a host path before saving or exporting it. Each export runs
 * the Export command, turns the PC platform on where needed and clicks the switcher's enter
 * button. Expected paths are relative to the host folder, because the subject file and CellSrcs
 * sit side by side there.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

public class SubjectEditorTests
{
    /// <summary>
    /// T and E are path prefixes for the toolbar and the course-edit window; Export is the toolbar
    /// click that comes before the platform switcher steps.
    /// </summary>
    private const string T = "SubjectWindow/Toolbar/";
    private const string E = "SubjectWindow/SubjectEditor/CourseEditWin/";
    private const string Export = "click " + T + "ExportBtn";

    /// <summary>CellSrcs with a.png and Import/ holding c.jpg and a bundle folder with two platforms.</summary>
    private static string MakeSrcs(TestHost host)
    {
        string srcs = host.PathOf("CellSrcs");
        foreach (string platform in new[] { "Windows", "Android" })
        {
            Directory.CreateDirectory(Path.Combine(srcs, "Import", "Tree[struct]", platform));
            // Each tree.struct holds its platform's name, so the Windows and Android copies have
            // different content.
            File.WriteAllText(Path.Combine(srcs, "Import", "Tree[struct]", platform, "tree.struct"), platform);
        }
        File.WriteAllText(Path.Combine(srcs, "Import", "c.jpg"), "jpg");
        File.WriteAllText(Path.Combine(srcs, "a.png"), "png");
        return srcs;
    }

    [Fact]
    public void NewSubjectWithAnAddedSourceAndAnImportedFolderSavesAndExportsForPC()
    {
        using (TestHost host = new TestHost())
        {
            string srcs = MakeSrcs(host);
            host.Run("click Menu/SubjectBtn", "click " + T + "NewBtn", "choose " + host.PathOf("Cell.subject"),
                "type " + E + "Title/name Cell", "click " + E + "AddSrcBtn", "choose " + Path.Combine(srcs, "a.png"),
                "click " + E + "Title/ImportBtn", "choose " + Path.Combine(srcs, "Import"), "wait 0.05",
                "click " + T + "SaveBtn");

            XmlDocument doc = new XmlDocument();
            doc.Load(host.PathOf("Cell.subject"));
            Assert.Equal("Cell", doc.DocumentElement.GetAttribute("name"));
            // The folder import keeps only the Windows copy of the bundle: the Android tree.struct
            // is missing from the src list. Every url is relative to the folder that holds the
            // subject file.
            Assert.Equal(new[] { "CellSrcs/a.png", "CellSrcs/Import/c.jpg", "CellSrcs/Import/Tree[struct]/Windows/tree.struct" },
                doc.SelectNodes("subject/src").Cast<XmlElement>().Select(e => e.GetAttribute("url")));

            host.Run(Export, "toggle PlatformSwitcher/Platforms/PC on", "click PlatformSwitcher/EnterBtn");

            // The pack lists the subject file first, then the sources in a different order from
            // the XML: the bundle file and c.jpg come before a.png.
            Assert.Equal(new[] { "Cell.subject", "CellSrcs/Import/Tree[struct]/Windows/tree.struct", "CellSrcs/Import/c.jpg", "CellSrcs/a.png" },
                TestHost.Entries(host.PathOf("Cell.spkWin")));
        }
    }

    [Fact]
    public void ExportAsksBeforeOverwritingPacksFromTheLibraryAndNamesMissingFolders()
    {
        using (TestHost host = new TestHost())
        {
            string srcs = MakeSrcs(host);
            string pc = host.PathOf("Cell.spkWin");
            host.Run("click Menu/SubjectBtn", "click " + T + "NewBtn", "choose " + host.PathOf("Cell.subject"),
                "click " + E + "AddSrcBtn", "choose " + Path.Combine(srcs, "a.png"),
                Export, "toggle PlatformSwitcher/Platforms/PC on", "click PlatformSwitcher/EnterBtn");
            // Overwriting the pack with plain text gives a marker; it must survive while the
            // overwrite prompt is open and be replaced by a real pack only after OK.
            File.WriteAllText(pc, "old");

            Assert.Contains("该路径下已存在同名包，是否覆盖？", host.Run(Export, "click PlatformSwitcher/EnterBtn", "show Msg"));
            Assert.Equal("old", File.ReadAllText(pc));
            host.Run("click Msg/Window/OkBtn");
            Assert.Equal(new[] { "Cell.subject", "CellSrcs/a.png" }, TestHost.Entries(pc));

            File.Delete(pc);
            // With the source library on and its root set to a folder that was never created,
            // export reports the missing folder instead of packing.
            host.Run("toggle " + T + "UsingSrcLib on", "click " + T + "SetSrcRootPathBtn", "choose " + host.PathOf("NoLib"));
            Assert.Contains("课程资源文件夹不存在", host.Run(Export, "click PlatformSwitcher/EnterBtn", "show Msg", "click Msg/Window/OkBtn"));
            host.Run("click " + T + "SetSrcRootPathBtn", "choose " + srcs, Export, "click PlatformSwitcher/EnterBtn");
            // This pack may appear only after Run returns, so the test polls for the file before
            // reading its entries.
            host.WaitUntil(() => File.Exists(pc));
            Assert.Equal(new[] { "Cell.subject", "CellSrcs/a.png" }, TestHost.Entries(pc));
            host.Run("toggle " + T + "UsingSrcLib off");

            // With the library off again and the source tree deleted, export must report that the
            // subject or its source folder is missing.
            Directory.Delete(srcs, true);
            Assert.Contains("课程文件或课程资源文件夹不存在", host.Run(Export, "click PlatformSwitcher/EnterBtn", "show Msg"));
        }
    }

    [Fact]
    public void TheFolderImportsWaitTipOfZeroSecondsClearsAfterTheDefaultTime()
    {
        using (TestHost host = new TestHost())
        {
            string srcs = MakeSrcs(host);
            host.Run("click Menu/SubjectBtn", "click " + T + "NewBtn", "choose " + host.PathOf("Cell.subject"),
                "click " + T + "ImportFromFolderBtn", "choose " + Path.Combine(srcs, "Import"));
            // The test expects the tip to be shown right after the folder is chosen and to be gone
            // once 2.1 seconds have been waited.
            Assert.Contains("正在自动生成主题课", host.Run("show Tips"));

            Assert.DoesNotContain("正在自动生成主题课", host.Run("wait 2.1", "show Tips"));
        }
    }
}
