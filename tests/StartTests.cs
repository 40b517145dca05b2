/*
 * Checks a fresh host's start state: the quiz editor and about window begin hidden while the menu
 * is active, and one menu click shows the quiz editor.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void WinManagerHidesTheWindowsAndTheMenuOpensOne()
    {
        using (TestHost host = new TestHost())
        {
            Assert.Contains("QuizEditor is hidden", host.Run("show QuizEditor"));
            Assert.Contains("AboutWindow is hidden", host.Run("show AboutWindow"));
            Assert.True(Commands.Resolve("Menu").activeInHierarchy);

            host.Run("click Menu/QuizBtn");

            Assert.True(Commands.Resolve("QuizEditor").activeInHierarchy);
            // After the click, the dump lists the editor's contents, such as its new-paper button.
            Assert.Contains("NewPaperBtn [button]", host.Run("show QuizEditor"));
        }
    }
}
