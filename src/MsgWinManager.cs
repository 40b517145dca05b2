/*
 * Drives one shared message window. Every ShowMsg overload ends in the five-argument one, which
 * sets the text, configures both answer buttons and activates the window. A button whose label is
 * null is hidden, so the shorter overloads show only the OK button. Each answer hides the window
 * before it runs its action, so an action that shows a new message leaves that message visible.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 消息窗口：显示一条消息和回答按钮；回答后窗口隐藏，再执行该回答的动作
/// </summary>
public class MsgWinManager : MonoBehaviour
{
    public static MsgWinManager Instance;

    public GameObject msgWin;
    public Text msgText;
    public Button okBtn;
    public Button otherBtn;
    //只关闭窗口
    public Button closeBtn;

    private void Awake()
    {
        Instance = this;
        closeBtn.onClick.AddListener(() => { msgWin.SetActive(false); });
    }

    public void ShowMsg(string msg)
    {
        ShowMsg(msg, "确定", null);
    }

    public void ShowMsg(string msg, string okText, UnityAction okAction)
    {
        ShowMsg(msg, okText, null, okAction, null);
    }

    public void ShowMsg(string msg, string okText, string otherText, UnityAction okAction, UnityAction otherAction)
    {
        msgText.text = msg;
        SetAnswer(okBtn, okText, okAction);
        SetAnswer(otherBtn, otherText, otherAction);
        msgWin.SetActive(true);
    }

    private void SetAnswer(Button btn, string text, UnityAction action)
    {
        btn.gameObject.SetActive(text != null);
        btn.GetComponentInChildren<Text>(true).text = text;
        // Clearing first stops a reused button from also running the previous message's action.
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() =>
        {
            msgWin.SetActive(false);
            action?.Invoke();
        });
    }
}
