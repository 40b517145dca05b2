/*
 * ShowTips restarts the timer: it stops every coroutine on this component before it starts a new
 * HideTips, so an older tip's timer cannot hide a newer tip early. For example, a 5-second tip
 * replaced after 1 second by a 2-second tip disappears 2 seconds after the replacement. The
 * waiting window is separate, and no timer touches it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 提示窗口：提示显示几秒后隐藏（0秒或更少按默认的2秒）；等待提示一直显示，直到取消
/// </summary>
public class TipsWinManager : MonoBehaviour
{
    public static TipsWinManager Instance;

    private const float defaultSeconds = 2f;

    public GameObject tipsWin;
    public Text tipsText;
    public GameObject dyEllipsisTipsWin;
    public Text dyEllipsisTipsText;

    private void Awake()
    {
        Instance = this;
    }

    public void ShowTips(string msg, float seconds = defaultSeconds)
    {
        tipsText.text = msg;
        tipsWin.SetActive(true);
        StopAllCoroutines();
        StartCoroutine(HideTips(seconds > 0 ? seconds : defaultSeconds));
    }

    private IEnumerator HideTips(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        tipsWin.SetActive(false);
    }

    public void ShowDyEllipsisTipsNeedCancel(string msg)
    {
        dyEllipsisTipsText.text = msg;
        dyEllipsisTipsWin.SetActive(true);
    }

    public void CancelDyEllipsisTips()
    {
        dyEllipsisTipsWin.SetActive(false);
    }
}
