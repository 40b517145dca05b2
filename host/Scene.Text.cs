// The text editor: its toolbar with the input-mode toggle, the seven level toggles in one group,
// the input field, the paragraph list and the paragraph prefab (TextEditor wires its own buttons).
using UnityEngine;
using UnityEngine.UI;

public partial class Scene
{
    partial void BuildText()
    {
        GameObject window = Go("TextEditor", null);
        TextEditor text = window.AddComponent<TextEditor>();

        Transform toolbar = Go("Toolbar", window.transform).transform;
        text.newTextBtn = Btn(toolbar, "NewTextBtn", "新建文本");
        text.openTextBtn = Btn(toolbar, "OpenTextBtn", "打开文本");
        text.saveTextBtn = Btn(toolbar, "SaveBtn", "保存");
        text.backTextBtn = Btn(toolbar, "BackBtn", "退出");
        // The input-mode toggle starts on, set without notifying its listeners.
        text.inputModeToggle = Tog(toolbar, "InputModeToggle", "输入模式", true);

        // Levels carries both a CanvasGroup and a ToggleGroup, so the level toggles can be blocked
        // together through toggleGroupCanvasGroup; show then prints Levels with "(disabled)".
        text.toggleGroupCanvasGroup = Add<CanvasGroup>(window.transform, "Levels");
        ToggleGroup group = text.toggleGroupCanvasGroup.gameObject.AddComponent<ToggleGroup>();
        Transform levels = group.transform;
        text.titleToggle = Tog(levels, "TitleToggle", "标题");
        text.subTitleToggle = Tog(levels, "SubtitleToggle", "副标题");
        text.head1Toggle = Tog(levels, "Head1Toggle", "一级标题");
        text.head2Toggle = Tog(levels, "Head2Toggle", "二级标题");
        text.head3Toggle = Tog(levels, "Head3Toggle", "三级标题");
        text.boldParaToggle = Tog(levels, "BoldParaToggle", "加粗正文");
        text.paraToggle = Tog(levels, "ParaToggle", "正文");
        // Passing true includes inactive toggles, so all seven join the single group.
        foreach (Toggle toggle in levels.GetComponentsInChildren<Toggle>(true))
        {
            toggle.group = group;
        }

        text.contentIF = Field(window.transform, "Content");
        // The placeholder is a child Text named Placeholder, with empty text.
        text.contentIF.placeholder = Label(text.contentIF.transform, "Placeholder", "");
        text.paraRectTransParent = (RectTransform)Go("Paras", window.transform).transform;

        // A paragraph row is a Text and a Button on one object, with an inactive Selected child
        // and an inactive Edit field.
        GameObject para = Prefab("Para");
        para.AddComponent<Text>();
        para.AddComponent<Button>();
        Go("Selected", para.transform, false);
        Add<InputField>(para.transform, "Edit", false);
        text.paraRectTranPrefab = (RectTransform)para.transform;

        AddWindow("TextBtn", "文本编辑", window);
    }
}
