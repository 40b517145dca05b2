/*
 * Drives the course-line editor through TestHost command strings and checks the files it writes.
 * The saved .courseline XML is read back through the url attributes of its courseLine/src
 * elements, and the exported .clpkWin package is listed through TestHost.Entries. Each test gets a
 * fresh host in its own temp folder and writes its source files to disk first. It then runs the
 * commands in the order the UI needs: open the course-line window, create a line at a chosen path,
 * add or import sources, then save or export.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

public class CourseLineEditorTests
{
    /// <summary>
    /// Path prefixes for the toolbar and the editor panel, joined with a child name to form the
    /// target of a "click" or "type" command.
    /// </summary>
    private const string T = "CourseLineWindow/Toolbar/";
    private const string E = "CourseLineWindow/CourseLineEditor/CourseEditWin/";

    /// <summary>A new course line with a.png and b.txt from LineSrcs added as sources.</summary>
    private static void NewLineWithTwoSources(TestHost host)
    {
        // The source files must exist before the "choose" commands below name them.
        Directory.CreateDirectory(host.PathOf("LineSrcs"));
        File.WriteAllText(host.PathOf("LineSrcs/a.png"), "png");
        File.WriteAllText(host.PathOf("LineSrcs/b.txt"), "txt");
        // Each "choose" answers the file dialog opened by the click just before it: first the path
        // of the new course line, then one source per AddSrcBtn.
        host.Run("click Menu/CourseLineBtn", "click " + T + "NewBtn", "choose " + host.PathOf("Line.courseline"),
            "type " + E + "Title/name Line", "click " + E + "AddSrcBtn", "choose " + host.PathOf("LineSrcs/a.png"),
            "click " + E + "AddSrcBtn", "choose " + host.PathOf("LineSrcs/b.txt"));
    }

    /// <summary>
    /// The urls come back in document order, so the assertions check the saved order as well as the
    /// values.
    /// </summary>
    private static string[] SavedUrls(TestHost host)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(host.PathOf("Line.courseline"));
        return doc.SelectNodes("courseLine/src").Cast<XmlElement>().Select(e => e.GetAttribute("url")).ToArray();
    }

    [Fact]
    public void NewCourseLineWithSourcesSavesAndExportsForPC()
    {
        using (TestHost host = new TestHost())
        {
            NewLineWithTwoSources(host);
            host.Run("click " + T + "SaveBtn");
            // The sources were chosen by absolute path but are expected to be saved relative to
            // the course line's folder.
            Assert.Equal(new[] { "LineSrcs/a.png", "LineSrcs/b.txt" }, SavedUrls(host));

            // Export goes through the platform switcher: PC is toggled on and EnterBtn confirms,
            // which should put Line.clpkWin beside the course line.
            host.Run("click " + T + "ExportBtn", "toggle PlatformSwitcher/Platforms/PC on", "click PlatformSwitcher/EnterBtn");

            // Entries sorts ordinally, so this list is in ordinal order, not the order the sources
            // were added.
            Assert.Equal(new[] { "Line.courseline", "LineSrcs/a.png", "LineSrcs/b.txt" }, TestHost.Entries(host.PathOf("Line.clpkWin")));
        }
    }

    [Fact]
    public void RemovingASourceDropsItFromTheSavedCourseLine()
    {
        using (TestHost host = new TestHost())
        {
            NewLineWithTwoSources(host);

            // SrcItem[0] is the first source row, a.png, and its CloseBtn removes it before the
            // save.
            host.Run("click " + E + "Sources/SrcItem[0]/Title/CloseBtn", "click " + T + "SaveBtn");

            Assert.Equal(new[] { "LineSrcs/b.txt" }, SavedUrls(host));
            // The removal is checked in the editor's shown list as well as in the saved file.
            Assert.Contains("LineSrcs/b.txt", host.Run("show " + E + "Sources"));
            Assert.DoesNotContain("LineSrcs/a.png", host.Run("show " + E + "Sources"));
        }
    }

    [Fact]
    public void SaveWithNothingOpenWritesNothing()
    {
        using (TestHost host = new TestHost())
        {
            // "cancel" dismisses the dialog opened by NewBtn, so no line is open when SaveBtn is
            // clicked; a printed tip is expected instead of an exception.
            string printed = host.Run("click Menu/CourseLineBtn", "click " + T + "NewBtn", "cancel", "click " + T + "SaveBtn");

            Assert.DoesNotContain("Exception", printed);
            Assert.Contains("没有正在编辑的课程", printed);
            // GetFiles lists only top-level files, so the host's App folder under Dir does not
            // count here.
            Assert.Empty(Directory.GetFiles(host.Dir));
        }
    }

    [Fact]
    public void AFolderImportNamesABundleSourceAfterItsFolder()
    {
        using (TestHost host = new TestHost())
        {
            // The folder name carries a bracketed suffix, and the saved source is expected to keep
            // the whole folder name, suffix included, as its name.
            Directory.CreateDirectory(host.PathOf("Imp/Tree[struct]/Windows"));
            File.WriteAllText(host.PathOf("Imp/Tree[struct]/Windows/tree.struct"), "w");
            // "wait 0.05" runs frames so the folder import can finish before SaveBtn is clicked.
            host.Run("click Menu/CourseLineBtn", "click " + T + "NewBtn", "choose " + host.PathOf("Line.courseline"),
                "click " + T + "ImportFromFolderBtn", "choose " + host.PathOf("Imp"), "wait 0.05", "click " + T + "SaveBtn");

            XmlDocument doc = new XmlDocument();
            doc.Load(host.PathOf("Line.courseline"));
            Assert.Equal("Tree[struct]", ((XmlElement)doc.SelectSingleNode("courseLine/src")).GetAttribute("name"));
        }
    }

    [Fact]
    public void AnInteraniBundleFolderIsImportedAndPackedAsABundle()
    {
        using (TestHost host = new TestHost())
        {
            Directory.CreateDirectory(host.PathOf("LineSrcs/Imp/Anim[interani]/Windows"));
            File.WriteAllText(host.PathOf("LineSrcs/Imp/Anim[interani]/Windows/anim.interani"), "w");
            File.WriteAllText(host.PathOf("LineSrcs/Imp/Anim[interani]/anim.json"), "j");
            host.Run("click Menu/CourseLineBtn", "click " + T + "NewBtn", "choose " + host.PathOf("Line.courseline"),
                "click " + T + "ImportFromFolderBtn", "choose " + host.PathOf("LineSrcs/Imp"), "wait 0.05",
                "click " + T + "ExportBtn", "toggle PlatformSwitcher/Platforms/PC on", "click PlatformSwitcher/EnterBtn");

            // Ordinal order puts "Windows/…" before "anim.json" because 'W' (0x57) sorts before
            // 'a' (0x61).
            Assert.Equal(new[] { "Line.courseline", "LineSrcs/Imp/Anim[interani]/Windows/anim.interani", "LineSrcs/Imp/Anim[interani]/anim.json" },
                TestHost.Entries(host.PathOf("Line.clpkWin")));
        }
    }
}
