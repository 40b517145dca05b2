/*
 * When clicked, the website button opens its child Text label's string as a URL.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 关于窗口，实现关于界面
/// </summary>
public class AboutWindow : MonoBehaviour
{
    public Button webSiteBtn;
    void Awake()
    {
        webSiteBtn.onClick.AddListener(() => {
            Application.OpenURL(webSiteBtn.GetComponentInChildren<Text>().text);

        });
    }

   
}
