// The about and help windows.
using UnityEngine;

public partial class Scene
{
    private void BuildAbout()
    {
        GameObject window = Go("AboutWindow", null);
        AboutWindow about = window.AddComponent<AboutWindow>();
        // The link button's label comes from the aboutLink setting, and AboutWindow receives the
        // button through webSiteBtn.
        about.webSiteBtn = Btn(window.transform, "WebSiteBtn", Setting("aboutLink"));
        AddWindow("AboutBtn", "关于", window);
    }

    private void BuildHelp()
    {
        GameObject window = Go("HelpWindow", null);
        HelpWindow help = window.AddComponent<HelpWindow>();
        help.helpDocUrl = Setting("helpDocUrl");
        // Scene wires OpenDocBtn itself, and OpenHelpDocument reads the helpDocUrl set just
        // before.
        Btn(window.transform, "OpenDocBtn", "帮助文档").onClick.AddListener(help.OpenHelpDocument);
        AddWindow("HelpBtn", "帮助", window);
    }
}
