// The update window: UpdateManager (version and software key from the settings) with its
// CanvasGroup, through which it hides and shows itself (WinManager leaves it), its buttons, the
// version list and the version row prefab; and the menu's check button wired to CheckUpdate.
using UnityEngine;
using UnityEngine.UI;

public partial class Scene
{
    partial void BuildUpdate()
    {
        GameObject window = Go("UpdateWindow", null);
        window.AddComponent<CanvasGroup>();
        UpdateManager update = window.AddComponent<UpdateManager>();
        update.curVersionID = Setting("curVersionID");
        update.softwareKey = Setting("softwareKey");
        update.versionItemsParent = (RectTransform)Add<UpdateLayout>(window.transform, "Versions").transform;
        update.ignoreBtn = Btn(window.transform, "IgnoreBtn", "忽略此版本");
        update.nextTimeBtn = Btn(window.transform, "NextTimeBtn", "下次再说");
        update.closeBtn = Btn(window.transform, "CloseBtn", "×");

        GameObject item = Prefab("VersionItem");
        Transform title = Go("Title", item.transform).transform;
        Label(title, "IDText", "");
        Btn(title, "InstallBtn", "安装");
        GameObject download = Go("DownloadBtn", title);
        download.AddComponent<Image>();
        download.AddComponent<Button>();
        Add<Image>(download.transform, "Image", false).fillAmount = 0;
        Label(download.transform, "Text", "下载");
        Label(item.transform, "Text", "");
        update.versionItemPrefab = (RectTransform)item.transform;

        Button check = Btn(menu, "CheckUpdateBtn", "检查更新");
        check.onClick.AddListener(() => update.CheckUpdate(check));
    }
}
