/*
 * Drives the course editor through TestHost's text commands (click, type, choose, cancel, toggle,
 * pick, wait, show), then checks the saved .course XML, the entries of the packed archives and
 * what show prints. Command paths run from the scene root by object names; in these tests a step
 * such as Chapter[1] stands for the second row of that name. NewCourse, Export and Saved wrap the
 * command runs most tests repeat, and each test works in its own TestHost folder through
 * host.PathOf.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using ModuleCourse;
using UnityEngine.UI;
using Xunit;

public class CourseEditorTests
{
    /// <summary>
    /// W, C and L are the edit window and its chapter and course-line lists; the command paths
    /// below are built on them.
    /// </summary>
    private const string W = "CourseEditor/Window/CourseEditWin";
    private const string C = W + "/Chapters";
    private const string L = W + "/CourseLines";

    private static void Write(string path, string text = "x")
    {
        // Makes the parent folders first, so one call can place a file deep in a bundle tree; the
        // default text serves files whose content no assertion reads.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>Opens the window and makes a new course Bio.course in the test's folder.</summary>
    private static void NewCourse(TestHost host)
    {
        // The choose command answers the file chooser the New button opens, naming Bio.course in
        // the test's folder.
        host.Run("click Menu/CourseBtn", "click CourseEditor/Toolbar/NewBtn", "choose " + host.PathOf("Bio.course"));
    }

    private static void Export(TestHost host, string platform)
    {
        // platform is the name of a toggle under PlatformSwitcher/Platforms, such as PC, Android
        // or All; EnterBtn starts the export with that toggle on.
        host.Run("click CourseEditor/Toolbar/ExportBtn", "toggle PlatformSwitcher/Platforms/" + platform + " on", "click PlatformSwitcher/EnterBtn");
    }

    private static XmlDocument Saved(TestHost host, string name = "Bio.course")
    {
        // Reads the file back from disk, so assertions see what Save wrote and not the editor's
        // state.
        XmlDocument doc = new XmlDocument();
        doc.Load(host.PathOf(name));
        return doc;
    }

    private static string[] Attrs(XmlDocument doc, string xpath, string attr)
    {
        return doc.SelectNodes(xpath).Cast<XmlElement>().Select(e => e.GetAttribute(attr)).ToArray();
    }

    [Fact]
    public void NewCourseWithAChapterSubjectAndSourceIsSavedAndExportedForPC()
    {
        string www = Directory.CreateTempSubdirectory("folders-").FullName;
        // TargetFolders.xml lists two folders, A and Bio; StaticServer serves it and its URL goes
        // to TestHost as the targetFoldersNameListUrl setting.
        Write(Path.Combine(www, "TargetFolders.xml"), "<Root><Item url=\"A\" name=\"a\"/><Item url=\"Bio\" name=\"b\"/></Root>");
        using (StaticServer server = new StaticServer(www))
        using (TestHost host = new TestHost(new Dictionary<string, string> { ["targetFoldersNameListUrl"] = server.Url("TargetFolders.xml") }))
        {
            NewCourse(host);
            // Making the course also made the BioSrcs folder beside Bio.course, where its sources
            // go.
            Assert.True(Directory.Exists(host.PathOf("BioSrcs")));
            Write(host.PathOf("BioSrcs/a.png"));
            host.Run("type " + W + "/Title/name Biology",
                "click " + C + "/AddChapterBtn",
                "click " + C + "/Chapter/Title/AddSub",
                "type " + C + "/Chapter/Subject/Title/name Cells",
                "click " + C + "/Chapter/Subject/Title/AddSrc",
                "choose " + host.PathOf("BioSrcs/a.png"),
                "click CourseEditor/Toolbar/SaveBtn");

            XmlDocument doc = Saved(host);
            Assert.Equal("Biology", doc.DocumentElement.GetAttribute("name"));
            Assert.Equal(new[] { "BioSrcs/a.png" }, Attrs(doc, "course/content/chapter/subject[@name='Cells']/src", "url"));

            host.Run("click CourseEditor/Toolbar/ExportBtn");
            // The dropdown fills only after the list comes from the server, so the test waits for
            // both options before pick takes index 1, the Bio item.
            host.WaitUntil(() => Commands.Resolve("PlatformSwitcher/TargetFolder").GetComponent<Dropdown>().options.Count == 2);
            host.Run("pick PlatformSwitcher/TargetFolder 1", "toggle PlatformSwitcher/Platforms/PC on", "click PlatformSwitcher/EnterBtn");

            // PC packs into Bio.cpkWin, and the output holds an OpenURL line naming the test's
            // folder.
            Assert.Equal(new[] { "Bio.course", "BioSrcs/a.png" }, TestHost.Entries(host.PathOf("Bio.cpkWin")));
            Assert.Contains("OpenURL " + host.Dir, host.Output);
            using (ZipArchive zip = ZipFile.OpenRead(host.PathOf("Bio.cpkWin")))
            {
                // A prefix picked from the folder list leaves the course unmarked.
                Assert.DoesNotContain("prefix=", new StreamReader(zip.GetEntry("Bio.course").Open()).ReadToEnd());
            }
        }
        // The served folder is removed only after the server and the host are disposed.
        Directory.Delete(www, true);
    }

    [Fact]
    public void ImportedBundleFoldersPackOnlyTheTargetPlatformOrAllThree()
    {
        using (TestHost host = new TestHost())
        {
            NewCourse(host);
            // A bundle folder named Tree[struct] with one tree.struct per platform, a shared
            // tree.json and a loose b.jpg, all under the folder to import.
            foreach (string platform in new[] { "Windows", "Android", "WebGL" })
            {
                Write(host.PathOf("BioSrcs/Imp/Tree[struct]/" + platform + "/tree.struct"), platform);
            }
            Write(host.PathOf("BioSrcs/Imp/Tree[struct]/tree.json"));
            Write(host.PathOf("BioSrcs/Imp/b.jpg"));
            host.Run("click " + C + "/AddChapterBtn",
                "click " + C + "/Chapter/Title/AddSub",
                "click " + C + "/Chapter/Subject/Title/ImportBtn",
                "choose " + host.PathOf("BioSrcs/Imp"),
                "click CourseEditor/Toolbar/SaveBtn");
            // Import adds only the Windows copy of the bundle and b.jpg as srcs; sorting the urls
            // makes the check hold whatever order import gives them.
            Assert.Equal(new[] { "BioSrcs/Imp/Tree[struct]/Windows/tree.struct", "BioSrcs/Imp/b.jpg" },
                Attrs(Saved(host), "//src", "url").OrderBy(u => u, System.StringComparer.Ordinal));

            // Android writes Bio.cpkAn and All writes Bio.cpk, both from the same saved course.
            Export(host, "Android");
            Export(host, "All");

            string[] common = { "Bio.course", "BioSrcs/Imp/Tree[struct]/tree.json", "BioSrcs/Imp/b.jpg" };
            // The Android package swaps the Windows copy for the Android one, and the course
            // inside it names the Android path too.
            Assert.Equal(common.Append("BioSrcs/Imp/Tree[struct]/Android/tree.struct").OrderBy(n => n, System.StringComparer.Ordinal),
                TestHost.Entries(host.PathOf("Bio.cpkAn")));
            using (ZipArchive zip = ZipFile.OpenRead(host.PathOf("Bio.cpkAn")))
            {
                Assert.Contains("url=\"BioSrcs/Imp/Tree[struct]/Android/tree.struct\"", new StreamReader(zip.GetEntry("Bio.course").Open()).ReadToEnd());
            }
            // All packs each platform copy of the bundle beside the shared files.
            Assert.Equal(common.Concat(new[] { "Android", "WebGL", "Windows" }.Select(p => "BioSrcs/Imp/Tree[struct]/" + p + "/tree.struct"))
                .OrderBy(n => n, System.StringComparer.Ordinal), TestHost.Entries(host.PathOf("Bio.cpk")));
        }
    }

    [Fact]
    public void ARepeatedArchiveKeyIsPackedOnceAndAMissingFileOnlyTips()
    {
        using (TestHost host = new TestHost())
        {
            // Only a.png exists; gone.png is named but never written.
            Write(host.PathOf("BioSrcs/a.png"));
            XmlDocument doc = new XmlDocument();
            // a.png is named three times, by two subjects and a course line, yet must be packed
            // once.
            doc.LoadXml("<course><content><chapter><subject><src url=\"BioSrcs/a.png\" /><src url=\"BioSrcs/gone.png\" />" +
                        "</subject><subject><src url=\"BioSrcs/a.png\" /></subject></chapter></content>" +
                        "<courseLines><courseLine><src url=\"BioSrcs/a.png\" /></courseLine></courseLines></course>");

            CourseEditingUtility.ExportCourse(host.PathOf("Bio.course"), doc, PlatformType.Windows);

            Assert.Equal(new[] { "Bio.course", "BioSrcs/a.png" }, TestHost.Entries(host.PathOf("Bio.cpkWin")));
            // The export still writes the package and reports the missing path in Tips.
            Assert.Contains("BioSrcs/gone.png", host.Run("show Tips"));
        }
    }

    [Fact]
    public void MovingItemsUpAndDownKeepsTheSavedOrderAsShown()
    {
        using (TestHost host = new TestHost())
        {
            NewCourse(host);
            Write(host.PathOf("BioSrcs/a.png"));
            Write(host.PathOf("BioSrcs/b.png"));
            // Two chapters c1, c2, then c2 moves up; two subjects go into the first chapter, now
            // c2, and s1 moves down; sources a, b go into its first subject, now s2, and b moves
            // up; course lines l1, l2, then l1 moves down; sources a, b go into the first line,
            // now l2, and a moves down.
            host.Run("click " + C + "/AddChapterBtn", "click " + C + "/AddChapterBtn",
                "type " + C + "/Chapter/Title/name c1", "type " + C + "/Chapter[1]/Title/name c2",
                "click " + C + "/Chapter[1]/Title/UpBtn",
                "click " + C + "/Chapter/Title/AddSub", "click " + C + "/Chapter/Title/AddSub",
                "type " + C + "/Chapter/Subject/Title/name s1", "type " + C + "/Chapter/Subject[1]/Title/name s2",
                "click " + C + "/Chapter/Subject/Title/DownBtn",
                "click " + C + "/Chapter/Subject/Title/AddSrc", "choose " + host.PathOf("BioSrcs/a.png"),
                "click " + C + "/Chapter/Subject/Title/AddSrc", "choose " + host.PathOf("BioSrcs/b.png"),
                "click " + C + "/Chapter/Subject/Source[1]/Title/UpBtn",
                "click " + W + "/CourseLinesTab",
                "click " + L + "/AddCourseLineBtn", "click " + L + "/AddCourseLineBtn",
                "type " + L + "/CourseLine/Title/name l1", "type " + L + "/CourseLine[1]/Title/name l2",
                "click " + L + "/CourseLine/Title/DownBtn",
                "click " + L + "/CourseLine/Title/AddSrc", "choose " + host.PathOf("BioSrcs/a.png"),
                "click " + L + "/CourseLine/Title/AddSrc", "choose " + host.PathOf("BioSrcs/b.png"),
                "click " + L + "/CourseLine/Source/Title/DownBtn",
                "click CourseEditor/Toolbar/SaveBtn");

            XmlDocument doc = Saved(host);
            Assert.Equal(new[] { "c2", "c1" }, Attrs(doc, "course/content/chapter", "name"));
            // XPath counts from 1, so chapter[1] is the first chapter, c2, while the command path
            // Chapter[1] above meant the second row.
            Assert.Equal(new[] { "s2", "s1" }, Attrs(doc, "course/content/chapter[1]/subject", "name"));
            Assert.Equal(new[] { "b", "a" }, Attrs(doc, "course/content/chapter[1]/subject[1]/src", "name"));
            Assert.Equal(new[] { "l2", "l1" }, Attrs(doc, "course/courseLines/courseLine", "name"));
            Assert.Equal(new[] { "b", "a" }, Attrs(doc, "course/courseLines/courseLine[1]/src", "name"));
            // The shown lists must match the saved order: c2 before c1 and l2 before l1.
            string shown = host.Run("show " + C, "show " + L);
            Assert.True(shown.IndexOf("\"c2\"") < shown.IndexOf("\"c1\"") && shown.IndexOf("\"l2\"") < shown.IndexOf("\"l1\""));
        }
    }

    [Fact]
    public void AnOpenedCourseRoundTripsAndExportsFromTheLibrary()
    {
        // Empty attributes, sys flags and the intro and tags elements are all in the text, and the
        // saved root must equal it character for character, so a save with no edits has to keep
        // each value and the attribute order.
        const string course = "<?xml version=\"1.0\" encoding=\"utf-8\"?><course name=\"Geo\"><intro>Rocks</intro>" +
            "<tags><tag>geo</tag><tag>stone</tag></tags><content><chapter id=\"0\" name=\"c1\" intro=\"i\">" +
            "<subject id=\"0\" name=\"s1\" intro=\"\"><src id=\"m-Score\" name=\"m\" url=\"Lib/m.png\" para=\"p\" thumbnail=\"\" sys=\"True\" />" +
            "</subject></chapter></content><courseLines><courseLine id=\"\" name=\"l1\" intro=\"\" url=\"\">" +
            "<src id=\"\" name=\"m\" url=\"Lib/m.png\" para=\"\" thumbnail=\"\" sys=\"False\" /></courseLine></courseLines></course>";
        using (TestHost host = new TestHost())
        {
            Write(host.PathOf("Geo.course"), course);
            Write(host.PathOf("Lib/m.png"));
            // Clicking the chapter's and then the subject's Icon opens their rows, so show can
            // list the source's url field.
            host.Run("click Menu/CourseBtn", "click CourseEditor/Toolbar/OpenBtn", "choose " + host.PathOf("Geo.course"),
                "click " + C + "/Chapter/Title/Icon", "click " + C + "/Chapter/Subject/Title/Icon");
            string shown = host.Run("show " + W);
            // The two tags appear as one field joined with '|'.
            Assert.Contains("tags [field \"geo|stone\"]", shown);
            Assert.Contains("urlInputField [field \"Lib/m.png\"]", shown);
            Assert.Contains("name [field \"l1\"]", shown);

            host.Run("click CourseEditor/Toolbar/SaveBtn");
            XmlDocument original = new XmlDocument();
            original.LoadXml(course);
            Assert.Equal(original.DocumentElement.OuterXml, Saved(host, "Geo.course").DocumentElement.OuterXml);

            try
            {
                // With the library on and its root at Lib, the src Lib/m.png is packed under that
                // same name.
                host.Run("toggle CourseEditor/Library/UseLibToggle on", "click CourseEditor/Library/SetRootBtn", "choose " + host.PathOf("Lib"));
                Export(host, "PC");
                // Export ends with an OpenURL line, so the test waits for it before reading the
                // package.
                host.WaitUntil(() => host.Output.Contains("OpenURL"));
            }
            finally
            {
                host.Run("toggle CourseEditor/Library/UseLibToggle off");
            }
            Assert.Equal(new[] { "Geo.course", "Lib/m.png" }, TestHost.Entries(host.PathOf("Geo.cpkWin")));
        }
    }

    [Fact]
    public void ExitAfterAnEditOffersToSaveAndSaveWritesTheEdit()
    {
        using (TestHost host = new TestHost())
        {
            NewCourse(host);
            // Renaming the course and adding a chapter are edits, so Back must bring up the save
            // prompt rather than the plain exit one.
            string asked = host.Run("type " + W + "/Title/name Biology", "click " + C + "/AddChapterBtn",
                "click CourseEditor/Toolbar/BackBtn", "show Msg");
            Assert.Contains("是否保存并退出当前课程的编辑", asked);
            Assert.Contains("不保存", asked);

            // OkBtn on that prompt saves and closes: the editor hides, and the file holds the new
            // name and the one chapter.
            Assert.Contains("CourseEditor is hidden", host.Run("click Msg/Window/OkBtn", "show CourseEditor"));
            Assert.Equal("Biology", Saved(host).DocumentElement.GetAttribute("name"));
            Assert.Single(Attrs(Saved(host), "course/content/chapter", "name"));

            // Opened and not edited: the plain prompt; a chapter renamed: the save prompt.
            Assert.Contains("是否退出课程编辑", host.Run("click Menu/CourseBtn", "click CourseEditor/Toolbar/OpenBtn",
                "choose " + host.PathOf("Bio.course"), "click CourseEditor/Toolbar/BackBtn", "show Msg"));
            Assert.Contains("是否保存并退出当前课程的编辑", host.Run("click Msg/Window/OkBtn", "click Menu/CourseBtn",
                "click CourseEditor/Toolbar/OpenBtn", "choose " + host.PathOf("Bio.course"),
                "type " + C + "/Chapter/Title/name c1", "click CourseEditor/Toolbar/BackBtn", "show Msg"));
        }
    }

    [Fact]
    public void AddingIntoALoadedChapterSubjectOrCourseLineNotYetExpandedShowsItsLoadedRowsFirst()
    {
        using (TestHost host = new TestHost())
        {
            // One chapter with one subject and source, and one course line with one source, none
            // of them expanded yet after opening.
            Write(host.PathOf("Geo.course"), "<course name=\"Geo\"><intro /><tags /><content><chapter id=\"0\" name=\"c1\" intro=\"\">" +
                "<subject id=\"0\" name=\"s1\" intro=\"\"><src id=\"\" name=\"m\" url=\"GeoSrcs/m.png\" para=\"\" /></subject></chapter></content>" +
                "<courseLines><courseLine id=\"\" name=\"l1\" intro=\"\" url=\"\"><src id=\"\" name=\"m\" url=\"GeoSrcs/m.png\" para=\"\" />" +
                "</courseLine></courseLines></course>");
            Write(host.PathOf("GeoSrcs/b.png"));
            host.Run("click Menu/CourseBtn", "click CourseEditor/Toolbar/OpenBtn", "choose " + host.PathOf("Geo.course"),
                "click " + C + "/Chapter/Title/AddSub", "type " + C + "/Chapter/Subject[1]/Title/name s2",
                "click " + C + "/Chapter/Subject/Title/AddSrc", "choose " + host.PathOf("GeoSrcs/b.png"),
                "click " + W + "/CourseLinesTab", "click " + L + "/CourseLine/Title/AddSrc", "choose " + host.PathOf("GeoSrcs/b.png"),
                "click CourseEditor/Toolbar/SaveBtn");

            // The added subject s2 goes after the loaded s1.
            Assert.Equal(new[] { "s1", "s2" }, Attrs(Saved(host, "Geo.course"), "course/content/chapter/subject", "name"));
            string shown = host.Run("show " + C, "show " + L);
            // Each list shows its loaded source m ahead of the added b, first under the subject,
            // then under the course line.
            Assert.Equal(new[] { "m", "b", "m", "b" }, shown.Split('\n').Where(l => l.Contains("urlInputField"))
                .Select(l => l.Contains("GeoSrcs/m.png") ? "m" : "b"));
        }
    }

    [Fact]
    public void SaveAfterACancelledNewWritesNothing()
    {
        using (TestHost host = new TestHost())
        {
            // Cancelling the New chooser leaves no course, so Save must print the no-course
            // message without an exception and write no file.
            string printed = host.Run("click Menu/CourseBtn", "click CourseEditor/Toolbar/NewBtn", "cancel", "click CourseEditor/Toolbar/SaveBtn");

            Assert.DoesNotContain("Exception", printed);
            Assert.Contains("没有正在编辑的课程", printed);
            Assert.Empty(Directory.GetFiles(host.Dir));
        }
    }

    [Fact]
    public void ACourseImportNamesABundleSourceAfterItsFolder()
    {
        using (TestHost host = new TestHost())
        {
            NewCourse(host);
            // The bundle lies two folders below the imported one, under Ch/Sub.
            Write(host.PathOf("BioSrcs/Imp/Ch/Sub/Bone[struct]/Windows/bone.struct"));
            host.Run("click " + W + "/Title/ImportBtn", "choose " + host.PathOf("BioSrcs/Imp"), "wait 0.05", "click CourseEditor/Toolbar/SaveBtn");

            // The saved src takes the bundle folder's name, not the name of the struct file inside
            // it.
            Assert.Equal(new[] { "Bone[struct]" }, Attrs(Saved(host), "course/content/chapter/subject/src", "name"));
        }
    }
}
