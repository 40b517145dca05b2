/*
 * Drives the quiz editor through TestHost and checks the .qzx files it writes as XML. A file is a
 * Root holding Page elements, each with id, tip and correctAnswer attributes, a question and
 * lettered select options. Question builds the typing commands for one page as newline-joined text
 * that the tests extend and then split into separate Run arguments. The tests cover a new paper
 * through saving, paging, reopening in a second host, deleting and quitting, plus the validation
 * tips on save, the save prompt when changing page, and a file that fails to load.
 */
using System.IO;
using System.Xml;
using Xunit;

public class QuizEditorTests
{
    private const string Bar = "QuizEditor/Toolbar/";
    private const string Pager = "QuizEditor/Body/Pager/";
    private const string C = "QuizEditor/Body/Content/";

    private static string Question(string q, string tip, params string[] options)
    {
        // The commands are joined with "\n" so callers can append more and split the result into
        // Run's arguments.
        string cmds = "type " + C + "Question " + q + "\ntype " + C + "Analysis " + tip;
        for (int i = 0; i < options.Length; i++)
        {
            cmds += "\ntype " + C + "Option[" + i + "]/Text " + options[i];
        }
        return cmds;
    }

    [Fact]
    public void NewPaperQuestionsSavePageOpenDeleteAndQuit()
    {
        using (TestHost host = new TestHost())
        {
            string p = host.PathOf("P.qzx");
            host.Run("click Menu/QuizBtn", "click " + Bar + "NewPaperBtn", "choose " + p);
            // Choosing a path for a new paper does not create the file; only a save does.
            Assert.False(File.Exists(p));
            // Options are 3, 4, four and 5, and Option[1] and Option[2] are marked. AddOptionBtn
            // adds Option[4], typed "22", and Option[3] ("5") is removed. That leaves 3, 4, four,
            // 22 labelled A to D with correctAnswer "BC".
            host.Run((Question("2+2=?", "Two and two.", "3", "4", "four", "5") + "\ntoggle " + C + "Option[1] on\ntoggle " + C +
                      "Option[2] on\nclick " + C + "AddOptionBtn\ntype " + C + "Option[4]/Text 22\nclick " + C +
                      "Option[3]/RemoveBtn\nclick " + Bar + "SaveBtn").Split('\n'));

            XmlDocument doc = new XmlDocument();
            doc.Load(p);
            Assert.Equal("<Page id=\"0\" tip=\"Two and two.\" correctAnswer=\"BC\"><question>2+2=?</question>" +
                         "<select label=\"A\">3</select><select label=\"B\">4</select><select label=\"C\">four</select>" +
                         "<select label=\"D\">22</select></Page>", doc.SelectSingleNode("Root").InnerXml);

            host.Run("click " + Pager + "NewQuizBtn");
            // The unindexed "Option" is the first one, so this page's answer is A.
            host.Run((Question("Capital?", "Paris.", "Paris", "Rome", "Oslo", "Bern") + "\ntoggle " + C + "Option on\nclick " + Bar + "SaveBtn").Split('\n'));
            Assert.Contains("PageText \"2 / 2\"", host.Run("show " + Pager));
            string pre = host.Run("click " + Pager + "PreBtn", "show QuizEditor/Body");
            Assert.Contains("PageText \"1 / 2\"", pre);
            Assert.Contains("Question [field \"2+2=?\"]", pre);
            Assert.Contains("PageText \"2 / 2\"", host.Run("click " + Pager + "NextBtn", "show " + Pager));

            // A second host opens the same file with no editor state carried over.
            using (TestHost fresh = new TestHost())
            {
                string shown = fresh.Run("click Menu/QuizBtn", "click " + Bar + "OpenPaperBtn", "choose " + p, "show QuizEditor/Body");
                Assert.Contains("PageText \"1 / 2\"", shown);
                // The third option, "four", is expected to show as checked, matching B and C from
                // the saved answer.
                Assert.Contains("Option [x]\n      Text [field \"four\"]", shown.Replace("\r", ""));

                // Deleting the first page is expected to rewrite the file right away, leaving only
                // "Capital?".
                fresh.Run("click " + Pager + "DeleteBtn", "click Msg/Window/OkBtn");
                doc.Load(p);
                Assert.Single(doc.SelectNodes("Root/Page"));
                Assert.Equal("Capital?", doc.SelectSingleNode("Root/Page/question").InnerText);

                // BackBtn after an unsaved edit asks whether to save and quit; OK should save the
                // edit and then hide the editor.
                fresh.Run("type " + C + "Question Capital of France?", "click " + Bar + "BackBtn");
                Assert.Contains("是否保存当前试题并退出", fresh.Run("show Msg"));
                Assert.Contains("QuizEditor is hidden", fresh.Run("click Msg/Window/OkBtn", "show QuizEditor"));
                doc.Load(p);
                Assert.Equal("Capital of France?", doc.SelectSingleNode("Root/Page/question").InnerText);
            }
        }
    }

    [Fact]
    public void EachCheckShowsItsTipAndSavesNothing()
    {
        using (TestHost host = new TestHost())
        {
            host.Run("click Menu/QuizBtn", "click " + Bar + "NewPaperBtn", "choose " + host.PathOf("C.qzx"));
            // Each step fixes the cause of the previous tip, so each save fails on the next check
            // in order: empty question, no analysis, no correct answer, empty option text.
            string[] steps = { "show Tips", "type " + C + "Question Q", "type " + C + "Analysis A", "toggle " + C + "Option on" };
            string[] tips = { "题目为空", "没有为题目填写解析", "没有指定正确答案", "有选项的描述为空" };
            for (int i = 0; i < tips.Length; i++)
            {
                string shown = host.Run(steps[i], "click " + Bar + "SaveBtn", "show");
                Assert.Contains("Text \"" + tips[i] + "\"", shown);
                Assert.Contains("试题录入有误，请检查后再保存", shown);
                // The error message must be dismissed before the next round.
                host.Run("click Msg/Window/OkBtn");
            }
            // No save passed its checks, so no file should exist.
            Assert.False(File.Exists(host.PathOf("C.qzx")));
        }
    }

    [Fact]
    public void AfterQuitAndReopenThePageBodyIsHidden()
    {
        using (TestHost host = new TestHost())
        {
            // The quit prompt is answered with OtherBtn, and after reopening the editor the body
            // is expected to be hidden.
            string shown = host.Run("click Menu/QuizBtn", "click " + Bar + "NewPaperBtn", "choose " + host.PathOf("P.qzx"),
                "click " + Bar + "BackBtn", "click Msg/Window/OtherBtn", "click Menu/QuizBtn", "show QuizEditor/Body");

            Assert.Contains("QuizEditor/Body is hidden", shown);
        }
    }

    /// <summary>
    /// A two-page paper whose pages each have one option, A, marked correct.
    /// </summary>
    private const string TwoPages = "<Root><Page id=\"0\" tip=\"T1\" correctAnswer=\"A\"><question>Q1</question><select label=\"A\">x</select></Page>" +
                                    "<Page id=\"1\" tip=\"T2\" correctAnswer=\"A\"><question>Q2</question><select label=\"A\">y</select></Page></Root>";

    [Fact]
    public void MovingToAnotherPageAsksToSaveAndASaveThatFailsItsChecksKeepsTheEdits()
    {
        using (TestHost host = new TestHost())
        {
            string p = host.PathOf("P.qzx");
            File.WriteAllText(p, TwoPages);
            // Editing Q1 and then moving to the next page brings up the save prompt.
            host.Run("click Menu/QuizBtn", "click " + Bar + "OpenPaperBtn", "choose " + p, "type " + C + "Question Q1 edited", "click " + Pager + "NextBtn");
            Assert.Contains("是否保存当前试题", host.Run("show Msg"));
            Assert.Contains("PageText \"2 / 2\"", host.Run("click Msg/Window/OkBtn", "show " + Pager));
            XmlDocument doc = new XmlDocument();
            doc.Load(p);
            Assert.Equal("Q1 edited", doc.SelectSingleNode("Root/Page/question").InnerText);

            // Blank option text makes the save behind NewPaperBtn's prompt fail; the error shows
            // and the file browser is expected not to open.
            host.Run("type " + C + "Option/Text ", "click " + Bar + "NewPaperBtn", "click Msg/Window/OkBtn");
            Assert.Contains("试题录入有误，请检查后再保存", host.Run("show Msg"));
            Assert.False(SimpleFileBrowser.FileBrowser.IsOpen);
            // Quitting with a failing page is answered with OK twice; the body should stay visible
            // with the Q2 edits kept.
            string shown = host.Run("click Msg/Window/OkBtn", "click " + Bar + "BackBtn", "click Msg/Window/OkBtn", "click Msg/Window/OkBtn", "show QuizEditor/Body");
            Assert.Contains("Question [field \"Q2\"]", shown);
            Assert.DoesNotContain("is hidden", shown);
        }
    }

    [Fact]
    public void AFileThatDoesNotLoadLeavesThePaperOpenAndDeletingTheOnlyQuestionClearsThePage()
    {
        using (TestHost host = new TestHost())
        {
            string p = host.PathOf("P.qzx");
            File.WriteAllText(p, TwoPages);
            // Truncated XML that should fail to load; the earlier paper is expected to stay open,
            // so the save below still writes P.qzx.
            File.WriteAllText(host.PathOf("bad.qzx"), "<Root><Page>");
            host.Run("click Menu/QuizBtn", "click " + Bar + "OpenPaperBtn", "choose " + p, "click " + Bar + "OpenPaperBtn", "choose " + host.PathOf("bad.qzx"),
                "type " + C + "Question Q1 edited", "click " + Bar + "SaveBtn");
            XmlDocument doc = new XmlDocument();
            doc.Load(p);
            Assert.Equal("Q1 edited", doc.SelectSingleNode("Root/Page/question").InnerText);

            // Two deletes remove both pages, leaving "0 / 0", an empty question, no options and a
            // disabled DeleteBtn.
            for (int i = 0; i < 2; i++)
            {
                host.Run("click " + Pager + "DeleteBtn", "click Msg/Window/OkBtn");
            }
            string shown = host.Run("show QuizEditor/Body");
            Assert.Contains("PageText \"0 / 0\"", shown);
            Assert.Contains("Question [field \"\"]", shown);
            // AddOptionBtn is removed from the text first because its name contains "Option".
            Assert.DoesNotContain("Option", shown.Replace("AddOptionBtn", ""));
            Assert.Contains("DeleteBtn [button, disabled]", shown);
        }
    }
}
