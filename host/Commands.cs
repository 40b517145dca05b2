// The typed commands that stand in for mouse and keyboard: click, type, toggle, pick, choose,
// cancel, show, wait and quit. PATH is an object's path from the scene root, as Transform.Find
// takes it. Each command is followed by a frame, as a click would be on a screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns typed command lines into the actions a person would take on the built scene. Each control
/// is found by path, checked the way a person would see it, then changed directly through its
/// component or through FileBrowser. Messages for the user go to output.
/// </summary>
public class Commands
{
    /// <summary>
    /// Receives the user-facing messages, such as unknown command, nothing at a path, hidden and
    /// disabled. Exceptions are sent to Unity's log instead.
    /// </summary>
    private readonly TextWriter output;

    public Commands(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>Runs one command line; false once the program has quit.</summary>
    public bool Execute(string line)
    {
        line = line.Trim();
        // Blank and comment lines return at once, without running the frame that every other
        // command gets.
        if (line == "" || line.StartsWith("#"))
        {
            return !PlayerLoop.quitting;
        }
        // Splits into at most two parts, the command word and everything after it; "type Win/Field
        // a b" gives "type" and "Win/Field a b".
        string[] words = line.Split(new[] { ' ' }, 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        try
        {
            switch (words[0])
            {
                case "click":
                    Click(rest);
                    break;
                case "type":
                    Type(rest);
                    break;
                case "toggle":
                    SetToggle(rest);
                    break;
                case "pick":
                    Pick(rest);
                    break;
                case "choose":
                    Choose(rest);
                    break;
                case "cancel":
                    Cancel();
                    break;
                case "show":
                    Show(rest);
                    break;
                // Wait runs its own frames, so it returns here without the extra frame at the end;
                // parsing with the invariant culture means "0.5" works whatever the machine's
                // locale.
                case "wait":
                    Wait(double.Parse(rest, CultureInfo.InvariantCulture));
                    return !PlayerLoop.quitting;
                case "quit":
                    // Returns false straight away, with no trailing frame.
                    Application.Quit();
                    return false;
                default:
                    output.WriteLine("Unknown command: " + words[0] + " (click, type, toggle, pick, choose, cancel, show, wait, quit)");
                    break;
            }
        }
        catch (Exception e)
        {
            // A throwing command, such as a bad number after wait or a bad [n] in a path, is
            // logged and still followed by the frame.
            UnityEngine.Debug.LogException(e);
        }
        // The trailing frame lets the effects of listeners settle before the next command or show
        // reads the scene.
        PlayerLoop.RunFrame();
        return !PlayerLoop.quitting;
    }

    /// <summary>
    /// The scene object at path: the first name is a root of the scene, the rest as Transform.Find
    /// takes it. Copies made by Instantiate share their prefab's name: "Name[2]" is the third so named.
    /// </summary>
    public static GameObject Resolve(string path)
    {
        Transform found = null;
        // Leading and trailing slashes are ignored; "/Menu/CourseBtn/" is searched as Menu, then
        // CourseBtn.
        foreach (string part in path.Trim('/').Split('/'))
        {
            int bracket = part.IndexOf('[');
            string name = bracket < 0 ? part : part.Substring(0, bracket);
            // "Chapter[2]" gives the name Chapter and index 2; a non-numeric index makes int.Parse
            // throw, which Execute logs.
            int index = bracket < 0 ? 0 : int.Parse(part.Substring(bracket + 1).TrimEnd(']'));
            Transform next = null;
            foreach (Transform t in found == null ? Transforms(PlayerLoop.Roots) : Children(found))
            {
                // index counts down only on matches; for index 2 the first two Chapters take it to
                // 0 and the third is returned.
                if (t.name == name && index-- == 0)
                {
                    next = t;
                    break;
                }
            }
            if (next == null)
            {
                return null;
            }
            found = next;
        }
        return found == null ? null : found.gameObject;
    }

    /// <summary>
    /// Turns the root objects into transforms, so the root level and each child level go through
    /// the same search loop.
    /// </summary>
    private static IEnumerable<Transform> Transforms(IEnumerable<GameObject> roots)
    {
        foreach (GameObject root in roots)
        {
            yield return root.transform;
        }
    }

    /// <summary>
    /// Yields children in sibling order, which is the order the [n] index counts.
    /// </summary>
    private static IEnumerable<Transform> Children(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            yield return parent.GetChild(i);
        }
    }

    /// <summary>The control at path if a person could use it: it exists, shows, and is enabled.</summary>
    private T Usable<T>(string path) where T : Selectable
    {
        // Checks run in order: the component exists, then it is seen, then it can be used; the
        // first failure prints one message and gives null, which callers test before acting.
        GameObject go = Resolve(path);
        T control = go == null ? null : go.GetComponent<T>();
        if (control == null)
        {
            output.WriteLine("No " + typeof(T).Name.ToLowerInvariant() + " at " + path);
            return null;
        }
        if (!go.activeInHierarchy || !Visible(go.transform, true))
        {
            output.WriteLine(path + " is hidden");
            return null;
        }
        if (!control.interactable || !Visible(go.transform, false))
        {
            output.WriteLine(path + " is disabled");
            return null;
        }
        return control;
    }

    /// <summary>Whether the canvas groups above t let it be seen (alpha) or used (interactable, raycasts).</summary>
    private static bool Visible(Transform t, bool seen)
    {
        // Starts at t itself, so a CanvasGroup on the control counts as well as those on its
        // ancestors.
        for (; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            // For seeing, only alpha at or below 0 fails; for using, a group that is not
            // interactable or does not block raycasts fails.
            if (group != null && (seen ? group.alpha <= 0 : !group.interactable || !group.blocksRaycasts))
            {
                return false;
            }
        }
        return true;
    }

    private static string[] PathAndValue(string rest)
    {
        int space = rest.IndexOf(' ');
        // Splits at the first space, so a path cannot hold spaces but a value can; "A/B hello
        // world" gives "A/B" and "hello world", and a bare path gives an empty value.
        return space < 0 ? new[] { rest, "" } : new[] { rest.Substring(0, space), rest.Substring(space + 1) };
    }

    private void Click(string path)
    {
        // Invokes onClick directly, so the listeners run without any pointer events.
        Usable<Button>(path)?.onClick.Invoke();
    }

    /// <summary>Types TEXT into a field, replacing its text; "\n" stands for a new line.</summary>
    private void Type(string rest)
    {
        string[] pv = PathAndValue(rest);
        InputField field = Usable<InputField>(pv[0]);
        if (field != null)
        {
            // Assigns through the text property, not SetTextWithoutNotify as Scene.Field does; the
            // two characters backslash and n become a line break.
            field.text = pv[1].Replace("\\n", "\n");
        }
    }

    private void SetToggle(string rest)
    {
        string[] pv = PathAndValue(rest);
        // The value is checked before the path, so a wrong value prints usage without a hidden or
        // disabled message.
        if (pv[1] != "on" && pv[1] != "off")
        {
            output.WriteLine("toggle PATH on|off");
            return;
        }
        Toggle toggle = Usable<Toggle>(pv[0]);
        if (toggle != null)
        {
            toggle.isOn = pv[1] == "on";
        }
    }

    private void Pick(string rest)
    {
        string[] pv = PathAndValue(rest);
        Dropdown dropdown = Usable<Dropdown>(pv[0]);
        if (dropdown == null)
        {
            return;
        }
        // The index must be a position in options; with 3 options, "pick X 3" prints "X has no
        // option 3".
        if (!int.TryParse(pv[1], out int index) || index < 0 || index >= dropdown.options.Count)
        {
            output.WriteLine(pv[0] + " has no option " + pv[1]);
            return;
        }
        dropdown.value = index;
    }

    private void Choose(string path)
    {
        if (!FileBrowser.IsOpen)
        {
            output.WriteLine("No file dialog is open");
            return;
        }
        // A relative path is made absolute against the process's working directory before it is
        // submitted to the dialog.
        FileBrowser.Submit(Path.GetFullPath(path));
    }

    private void Cancel()
    {
        if (!FileBrowser.IsOpen)
        {
            output.WriteLine("No file dialog is open");
            return;
        }
        FileBrowser.Cancel();
    }

    /// <summary>Runs the player loop for that many seconds.</summary>
    public void Wait(double seconds)
    {
        // The do-while runs at least one frame even for 0 or negative seconds. Each frame is
        // followed by a 10 ms sleep, so "wait 1" runs at most about 100 frames, and stops early
        // once quitting.
        Stopwatch watch = Stopwatch.StartNew();
        do
        {
            PlayerLoop.RunFrame();
            System.Threading.Thread.Sleep(10);
        }
        while (watch.Elapsed.TotalSeconds < seconds && !PlayerLoop.quitting);
    }

    /// <summary>Prints the active objects under path (all of the scene without one) with their texts, values and states.</summary>
    private void Show(string path)
    {
        if (FileBrowser.IsOpen)
        {
            // The open dialog is reported before the tree, with its title, a folder marker and its
            // filters.
            output.WriteLine("File dialog: " + FileBrowser.Title + (FileBrowser.FolderMode ? " (folder)" : "") + " " + string.Join(" ", FileBrowser.Filters));
        }
        if (path == "")
        {
            foreach (GameObject root in PlayerLoop.Roots)
            {
                ShowTree(root.transform, 0);
            }
            return;
        }
        GameObject go = Resolve(path);
        if (go == null)
        {
            output.WriteLine("Nothing at " + path);
        }
        else if (!go.activeInHierarchy || !Visible(go.transform, true))
        {
            output.WriteLine(path + " is hidden");
        }
        else
        {
            ShowTree(go.transform, 0);
        }
    }

    private void ShowTree(Transform t, int depth)
    {
        // activeSelf is enough at each level because the recursion has already stopped at any
        // inactive ancestor; a group with alpha at or below 0 prunes its whole subtree.
        if (!t.gameObject.activeSelf)
        {
            return;
        }
        CanvasGroup group = t.GetComponent<CanvasGroup>();
        if (group != null && group.alpha <= 0)
        {
            return;
        }
        // Indents two spaces per level of depth.
        output.WriteLine(new string(' ', depth * 2) + t.name + Describe(t.gameObject));
        for (int i = 0; i < t.childCount; i++)
        {
            ShowTree(t.GetChild(i), depth + 1);
        }
    }

    private static string Describe(GameObject go)
    {
        StringBuilder sb = new StringBuilder();
        // Appends one note for each recognised component, in the order the components sit on the
        // object.
        foreach (Component c in go.GetComponents<Component>())
        {
            switch (c)
            {
                case Text text:
                    // Line breaks are written back as \n, the same form type accepts.
                    sb.Append(" \"" + text.text.Replace("\n", "\\n") + "\"");
                    break;
                // Images are shown only with a sprite or a partial fill; with no sprite and
                // fillAmount 0.5 this gives " [image  0.50]".
                case Image image when image.sprite != null || image.fillAmount < 1:
                    sb.Append(" [image " + (image.sprite != null ? image.sprite.name : "") + (image.fillAmount < 1 ? " " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture) : "") + "]");
                    break;
                case Button button:
                    sb.Append(button.interactable ? " [button]" : " [button, disabled]");
                    break;
                case Toggle toggle:
                    sb.Append(toggle.isOn ? " [x]" : " [ ]").Append(toggle.interactable ? "" : " (disabled)");
                    break;
                case InputField field:
                    sb.Append(" [field \"" + field.text.Replace("\n", "\\n") + "\"]").Append(field.interactable ? "" : " (disabled)");
                    break;
                case Slider slider:
                    sb.Append(" [slider " + slider.value.ToString("0.00", CultureInfo.InvariantCulture) + "]");
                    break;
                case Dropdown dropdown:
                    // An object with value 1 and options A, B, C gives " [dropdown 1 "B" of 3]";
                    // with no options the text is left out, so nothing is indexed.
                    sb.Append(" [dropdown " + dropdown.value + (dropdown.options.Count > 0 ? " \"" + dropdown.options[dropdown.value].text + "\"" : "") + " of " + dropdown.options.Count + "]").Append(dropdown.interactable ? "" : " (disabled)");
                    break;
                // A group that is not interactable is marked, though its subtree is still listed.
                case CanvasGroup group when !group.interactable:
                    sb.Append(" (disabled)");
                    break;
            }
        }
        return sb.ToString();
    }
}
