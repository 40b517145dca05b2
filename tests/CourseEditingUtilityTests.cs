/*
 * Calls CourseEditingUtility with no window: ExportCourse packs a course document and the files
 * its src urls name into the archive that GetPackageName names, and IsSrc decides which paths
 * count as sources.
 */
using System.IO;
using System.Xml;
using ModuleCourse;
using Xunit;

public class CourseEditingUtilityTests
{
    [Fact]
    public void ExportCoursePacksRelativeSourcesAndOnlyTheTargetPlatformOfABundle()
    {
        using (TestHost host = new TestHost())
        {
            string srcs = host.PathOf("BioSrcs");
            // Each platform folder gets a tree.struct holding its own folder path; the document
            // names only the Windows one.
            foreach (string folder in new[] { "Tree/Windows", "Tree/Android", "Tree/WebGL" })
            {
                Directory.CreateDirectory(Path.Combine(srcs, folder));
                File.WriteAllText(Path.Combine(srcs, folder, "tree.struct"), folder);
            }
            File.WriteAllText(Path.Combine(srcs, "Tree", "tree.json"), "top");
            File.WriteAllText(Path.Combine(srcs, "a.png"), "png");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<course><content><chapter><subject>" +
                        "<src url=\"BioSrcs/a.png\" /><src url=\"BioSrcs/Tree/Windows/tree.struct\" />" +
                        "</subject></chapter></content><courseLines /></course>");

            CourseEditingUtility.ExportCourse(host.PathOf("Bio.course"), doc, PlatformType.Windows);

            // tree.json, beside the platform folders and named by no src, must be packed too,
            // while the Android and WebGL copies stay out.
            Assert.Equal(new[] { "Bio.course", "BioSrcs/Tree/Windows/tree.struct", "BioSrcs/Tree/tree.json", "BioSrcs/a.png" },
                TestHost.Entries(host.PathOf("Bio.cpkWin")));
        }
    }

    [Fact]
    public void GetPackageNameGivesEachKindItsPackagePerPlatform()
    {
        // Worked cases: .course gives cpk, .subject spk, .courseline clpk; Windows adds Win,
        // Android An, WebGL Web, while All and Pico add nothing.
        Assert.Equal("/d/Bio.cpkWin", CourseEditingUtility.GetPackageName("/d/Bio.course", PlatformType.Windows));
        Assert.Equal("/d/Bio.cpkAn", CourseEditingUtility.GetPackageName("/d/Bio.course", PlatformType.Android));
        Assert.Equal("/d/Bio.cpk", CourseEditingUtility.GetPackageName("/d/Bio.course", PlatformType.All));
        Assert.Equal("/d/Cell.spkWeb", CourseEditingUtility.GetPackageName("/d/Cell.subject", PlatformType.WebGL));
        Assert.Equal("/d/Cell.spk", CourseEditingUtility.GetPackageName("/d/Cell.subject", PlatformType.Pico));
        Assert.Equal("/d/Line.clpkWin", CourseEditingUtility.GetPackageName("/d/Line.courseline", PlatformType.Windows));
    }

    [Fact]
    public void IsSrcTakesKnownExtensionsInAnyCaseAndBundleFolderNames()
    {
        // A known extension counts whatever its case, and so does a folder whose name ends in
        // [struct]; .md and a plain folder name do not.
        Assert.True(CourseEditingUtility.IsSrc("/d/a.PNG"));
        Assert.True(CourseEditingUtility.IsSrc("/d/quiz.qzx"));
        Assert.True(CourseEditingUtility.IsSrc("/d/Tree[struct]"));
        Assert.False(CourseEditingUtility.IsSrc("/d/notes.md"));
        Assert.False(CourseEditingUtility.IsSrc("/d/Tree"));
    }
}
