// The scene a Unity project would hold: every object the scripts look up by name or bind through
// public fields, with its components and inspector values (from the settings), the prefabs
// (outside the scene until instantiated), the button wiring the scene holds, a menu with a button
// that opens each window, the message and tips windows, and WinManager with the windows it hides.
using System.Collections.Generic;
using HMXR_Authorization;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;

public partial class Scene
{
    private readonly Dictionary<string, string> settings;
    private readonly Transform menu;
    private readonly List<GameObject> windowsToHide = new List<GameObject>();

    private Scene(Dictionary<string, string> settings)
    {
        this.settings = settings;
        menu = Go("Menu", null).transform;
    }

    /// <summary>Builds the scene from the settings and loads it (Awake and OnEnable are sent).</summary>
    public static void Build(Dictionary<string, string> settings)
    {
        PlayerLoop.Reset();
        if (FileBrowser.IsOpen)
        {
            FileBrowser.Cancel();
        }
        Application.dataPath = settings["dataPath"];
        Application.productName = Get(settings, "productName");
        Application.platform = (RuntimePlatform)System.Enum.Parse(typeof(RuntimePlatform), Get(settings, "platform", "WindowsPlayer"));

        Scene scene = new Scene(settings);
        scene.BuildAbout();
        scene.BuildHelp();
        scene.BuildPlugins();
        scene.BuildUpdate();
        scene.BuildQuiz();
        scene.BuildText();
        scene.BuildPlatformSwitcher();
        scene.BuildCourse();
        scene.BuildSubject();
        scene.BuildCourseLine();
        scene.BuildMessages();
        scene.BuildManagers();
        PlayerLoop.LoadScene();
    }

    // Each window's part of the scene, in its own file.
    partial void BuildPlugins();
    partial void BuildUpdate();
    partial void BuildText();
    partial void BuildCourse();
    partial void BuildSubject();
    partial void BuildCourseLine();

    private static string Get(Dictionary<string, string> settings, string key, string fallback = "")
    {
        return settings.TryGetValue(key, out string value) ? value : fallback;
    }

    private string Setting(string key)
    {
        return Get(settings, key);
    }

    /// <summary>A menu button that opens the window; the window is hidden by WinManager at start.</summary>
    private void AddWindow(string menuButton, string label, GameObject window)
    {
        Btn(menu, menuButton, label).onClick.AddListener(() => window.SetActive(true));
        windowsToHide.Add(window);
    }

    private void BuildMessages()
    {
        MsgWinManager msg = Go("Msg", null).AddComponent<MsgWinManager>();
        msg.msgWin = Go("Window", msg.transform, false);
        msg.msgText = Label(msg.msgWin.transform, "Text", "");
        msg.okBtn = Btn(msg.msgWin.transform, "OkBtn", "确定");
        msg.otherBtn = Btn(msg.msgWin.transform, "OtherBtn", "");
        msg.closeBtn = Btn(msg.msgWin.transform, "CloseBtn", "×");

        TipsWinManager tips = Go("Tips", null).AddComponent<TipsWinManager>();
        tips.tipsWin = Go("Window", tips.transform, false);
        tips.tipsText = Label(tips.tipsWin.transform, "Text", "");
        tips.dyEllipsisTipsWin = Go("Waiting", tips.transform, false);
        tips.dyEllipsisTipsText = Label(tips.dyEllipsisTipsWin.transform, "Text", "");
    }

    private void BuildManagers()
    {
        GameObject managers = Go("Managers", null);
        AuthorizationManager authorization = Go("AuthorizationManager", managers.transform).AddComponent<AuthorizationManager>();
        authorization.serverIP = Setting("serverIP");
        authorization.serverPort = Setting("serverPort");
        authorization.isvrPrjConfigPath = Setting("isvrPrjConfigPath");
        WinManager winManager = Go("WinManager", managers.transform).AddComponent<WinManager>();
        winManager.willHideGOsAfterAtarting = windowsToHide.ToArray();
    }

    // Building blocks of the scene's UI.

    public static GameObject Go(string name, Transform parent, bool active = true)
    {
        GameObject go = new GameObject(name, parent);
        go.SetActive(active);
        return go;
    }

    /// <summary>A prefab asset: kept outside the scene until a script instantiates it.</summary>
    public static GameObject Prefab(string name)
    {
        GameObject go = new GameObject(name);
        go.MarkAsPrefab();
        return go;
    }

    public static T Add<T>(Transform parent, string name, bool active = true) where T : Component
    {
        return Go(name, parent, active).AddComponent<T>();
    }

    public static Text Label(Transform parent, string name, string text)
    {
        Text label = Add<Text>(parent, name);
        label.text = text;
        return label;
    }

    /// <summary>A button with an Image and a child "Text" holding its label.</summary>
    public static Button Btn(Transform parent, string name, string label)
    {
        GameObject go = Go(name, parent);
        go.AddComponent<Image>();
        Label(go.transform, "Text", label);
        return go.AddComponent<Button>();
    }

    public static InputField Field(Transform parent, string name, string text = "")
    {
        InputField field = Add<InputField>(parent, name);
        field.SetTextWithoutNotify(text);
        return field;
    }

    /// <summary>A toggle with a child "Label".</summary>
    public static Toggle Tog(Transform parent, string name, string label, bool isOn = false)
    {
        Toggle toggle = Add<Toggle>(parent, name);
        Label(toggle.transform, "Label", label);
        toggle.SetIsOnWithoutNotify(isOn);
        return toggle;
    }
}
