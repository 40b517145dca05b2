/*
 * Exercises the text editor through host commands. Text is typed into the content field in input
 * mode; with input mode off, a paragraph is clicked and a level toggle is set on it, and then the
 * file is saved or opened. Each level is stored as size and bold tags around its line. Reopening a
 * file must give back the tagged paragraphs, while the content field shows only the bare lines.
 */
using System.IO;
using SimpleFileBrowser;
using Xunit;

public class TextEditorTests
{
    private const string Bar = "TextEditor/Toolbar/";

    [Fact]
    public void NewLevelsSaveSaveInPlaceOpenAndQuit()
    {
        using (TestHost host = new TestHost())
        {
            string t = host.PathOf("T.txt");
            string[] levels = { "Title", "Subtitle", "Head1", "Head2", "Head3", "BoldPara", "Title", "Para" };
            host.Run("click Menu/TextBtn", "click " + Bar + "NewTextBtn", "type TextEditor/Content L0\\nL1\\nL2\\nL3\\nL4\\nL5\\nL6",
                "toggle " + Bar + "InputModeToggle off");
            for (int i = 0; i < levels.Length; i++)
            {
                // Math.Min clamps the eighth pass to Para[6], so L6 gets Title first and then
                // Para, and is saved as Para.
                host.Run("click TextEditor/Paras/Para[" + System.Math.Min(i, 6) + "]", "toggle TextEditor/Levels/" + levels[i] + "Toggle on");
            }
            host.Run("click " + Bar + "SaveBtn", "choose " + t);
            // The levels map to tags as follows: Title is size 34 bold, Subtitle 30 plain, Head1
            // 30 bold, Head2 28 bold, Head3 26 bold, BoldPara 24 bold and Para 24 plain. Every
            // line ends with a newline.
            string saved = "<size=34><b>L0</b></size>\n<size=30>L1</size>\n<size=30><b>L2</b></size>\n<size=28><b>L3</b></size>\n" +
                           "<size=26><b>L4</b></size>\n<size=24><b>L5</b></size>\n<size=24>L6</size>\n";
            Assert.Equal(saved, File.ReadAllText(t));

            // A text that already has a path is saved in place, so no file browser opens and only
            // L6 changes, to size 28 bold.
            host.Run("click TextEditor/Paras/Para[6]", "toggle TextEditor/Levels/Head2Toggle on", "click " + Bar + "SaveBtn");
            Assert.False(FileBrowser.IsOpen);
            Assert.EndsWith("<size=28><b>L6</b></size>\n", File.ReadAllText(t));
            // Restores the first save so the fresh host opens known content.
            File.WriteAllText(t, saved);

            using (TestHost fresh = new TestHost())
            {
                string paras = fresh.Run("click Menu/TextBtn", "click " + Bar + "OpenTextBtn", "choose " + t,
                    "toggle " + Bar + "InputModeToggle off", "show TextEditor/Paras");
                foreach (string line in saved.TrimEnd('\n').Split('\n'))
                {
                    // Each saved line, tags included, must appear as one paragraph's text in the
                    // dump.
                    Assert.Contains("Para \"" + line + "\"", paras);
                }

                // Opened files count as changed: opening again asks first; the lines show untagged.
                string shown = fresh.Run("click " + Bar + "OpenTextBtn", "click Msg/Window/OtherBtn", "choose " + t, "show TextEditor");
                Assert.Contains("Content [field \"L0\\nL1\\nL2\\nL3\\nL4\\nL5\\nL6\\n\"]", shown);
                // Back asks whether to save and quit; after OK the editor is hidden and the file
                // must still equal saved.
                Assert.Contains("是否保存当前文本并退出", fresh.Run("click " + Bar + "BackBtn", "show Msg"));
                Assert.Contains("TextEditor is hidden", fresh.Run("click Msg/Window/OkBtn", "show TextEditor"));
                Assert.Equal(saved, File.ReadAllText(t));
            }
        }
    }

    [Fact]
    public void ANewTextTypedOnlyInInputModeIsSavedAsTyped()
    {
        using (TestHost host = new TestHost())
        {
            string t = host.PathOf("new.txt");
            host.Run("click Menu/TextBtn", "click " + Bar + "NewTextBtn", "type TextEditor/Content Gamma\\nDelta",
                "click " + Bar + "BackBtn", "click Msg/Window/OkBtn", "choose " + t);

            // Text typed only in input mode is saved without tags, and no final newline is added.
            Assert.Equal("Gamma\nDelta", File.ReadAllText(t));
        }
    }

    [Fact]
    public void ALineTypedInInputModeAfterOpeningIsSavedAndOpenedLinesKeepTheirLevels()
    {
        using (TestHost host = new TestHost())
        {
            string t = host.PathOf("plants.txt");
            File.WriteAllText(t, "<size=34><b>Plants</b></size>\n<size=28><b>Roots</b></size>\n");
            host.Run("click Menu/TextBtn", "click " + Bar + "OpenTextBtn", "choose " + t,
                "type TextEditor/Content Plants\\nRoots\\nLeaves grow.\\n", "click " + Bar + "SaveBtn");

            // The opened lines keep sizes 34 and 28, and the newly typed line is written with
            // Para's tags, size 24 without bold.
            Assert.Equal("<size=34><b>Plants</b></size>\n<size=28><b>Roots</b></size>\n<size=24>Leaves grow.</size>\n", File.ReadAllText(t));
        }
    }

    [Fact]
    public void AfterLinesAreRemovedALevelGoesToTheFirstParagraph()
    {
        using (TestHost host = new TestHost())
        {
            string t = host.PathOf("short.txt");
            // Para[2] is selected and then the content is cut to one line, so the selection points
            // past the end; the Title toggle must then land on L0, the only paragraph left.
            host.Run("click Menu/TextBtn", "click " + Bar + "NewTextBtn", "type TextEditor/Content L0\\nL1\\nL2", "toggle " + Bar + "InputModeToggle off",
                "click TextEditor/Paras/Para[2]", "toggle " + Bar + "InputModeToggle on", "type TextEditor/Content L0",
                "toggle " + Bar + "InputModeToggle off", "toggle TextEditor/Levels/TitleToggle on", "click " + Bar + "SaveBtn", "choose " + t);

            Assert.Equal("<size=34><b>L0</b></size>\n", File.ReadAllText(t));
        }
    }
}
