// The platform switcher that the three course windows share: the platform toggles in the order
// of PlatformType (Pico, Android, PC, All) in one group, the target-folder dropdown (empty, filled
// from targetFoldersNameListUrl), the icon path field and the enter button.
using ModuleCourse;
using UnityEngine;
using UnityEngine.UI;

public partial class Scene
{
    private PlatformSwitcher platformSwitcher;

    private void BuildPlatformSwitcher()
    {
        GameObject window = Go("PlatformSwitcher", null, false);
        platformSwitcher = window.AddComponent<PlatformSwitcher>();
        platformSwitcher.targetFoldersNameListUrl = Setting("targetFoldersNameListUrl");
        ToggleGroup group = Add<ToggleGroup>(window.transform, "Platforms");
        string[] names = { "Pico", "Android", "PC", "All" };
        platformSwitcher.platformToggles = new Toggle[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            platformSwitcher.platformToggles[i] = Tog(group.transform, names[i], names[i]);
            platformSwitcher.platformToggles[i].group = group;
        }
        platformSwitcher.targetFolderDP = Add<Dropdown>(window.transform, "TargetFolder");
        platformSwitcher.iconPathIF = Field(window.transform, "IconPath");
        platformSwitcher.enterBtn = Btn(window.transform, "EnterBtn", "确定");
        windowsToHide.Add(window);
    }
}
