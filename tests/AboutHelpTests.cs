/*
 * Each test gives TestHost one setting, clicks from the menu to a window's button and expects
 * Run's output to hold an OpenURL line with that setting's value: About uses aboutLink, Help uses
 * helpDocUrl.
 */
using System.Collections.Generic;
using Xunit;

public class AboutHelpTests
{
    [Fact]
    public void AboutOpensTheLinkOnItsButton()
    {
        using (TestHost host = new TestHost(new Dictionary<string, string> { ["aboutLink"] = "http://127.0.0.1:9/about" }))
        {
            Assert.Contains("OpenURL http://127.0.0.1:9/about", host.Run("click Menu/AboutBtn", "click AboutWindow/WebSiteBtn"));
        }
    }

    [Fact]
    public void HelpOpensTheHelpDocumentFromTheSettings()
    {
        using (TestHost host = new TestHost(new Dictionary<string, string> { ["helpDocUrl"] = "http://127.0.0.1:9/Static/Helps/EditorHelp.html" }))
        {
            Assert.Contains("OpenURL http://127.0.0.1:9/Static/Helps/EditorHelp.html", host.Run("click Menu/HelpBtn", "click HelpWindow/OpenDocBtn"));
        }
    }
}
