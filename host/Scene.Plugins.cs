// The plug-in package window: the scroll view with its content, the zip and unitypackage sprites,
// the tip text and the package row prefab (RemoteBtn with its downloader and slider; LocalBtn
// with its text, slider and remove button as child 2). The window is saved inactive, so its
// Start (which loads the list) runs when the menu first opens it.
using UnityEngine;
using UnityEngine.UI;

public partial class Scene
{
    partial void BuildPlugins()
    {
        GameObject window = Go("PluginWindow", null, false);
        PluginWindow plugins = window.AddComponent<PluginWindow>();
        plugins.prjScrollView = (RectTransform)Go("PrjScrollView", window.transform).transform;
        plugins.prjBtnsParent = (RectTransform)Go("Content", plugins.prjScrollView).transform;
        plugins.zipSprite = new Sprite("zip");
        plugins.upkSprite = new Sprite("upk");
        plugins.tipText = Label(window.transform, "TipText", PluginWindow.tipsStr);

        GameObject package = Prefab("Package");
        Button remote = Btn(package.transform, "RemoteBtn", "");
        remote.gameObject.AddComponent<FileDownloader>();
        PackageSlider(remote.transform);
        Button local = Btn(package.transform, "LocalBtn", "");
        PackageSlider(local.transform);
        Btn(local.transform, "RemoveBtn", "×");
        plugins.packagePrefab = (RectTransform)package.transform;

        AddWindow("PluginBtn", "插件", window);
    }

    private static void PackageSlider(Transform button)
    {
        Label(Add<Slider>(button, "Slider").transform, "Text", "");
    }
}
