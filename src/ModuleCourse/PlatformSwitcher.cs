/*
 * Lets the user pick a target platform and an output folder before an action supplied by the
 * caller runs. Toggle i stands for the PlatformType whose value is i. curPlatformType is pushed
 * back onto the toggles in Start and OnEnable, and only the toggles' listeners change it. A
 * coroutine downloads an XML list of folders, fills the dropdown and turns the chosen entry into
 * prefix. SelectPlatform wires the enter button to the caller's action, after which the panel
 * hides itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Xml;

namespace ModuleCourse
{
    /// <summary>
    /// Target platform of a package. The switcher's toggles are in this order (Pico, Android, PC,
    /// All); PC packs for Windows, and Pico and All take the utility's default (every platform).
    /// </summary>
    public enum PlatformType
    {
        Pico,
        Android,
        Windows,
        All,
        WebGL
    }

    public class PlatformSwitcher : MonoBehaviour
    {
        /// <summary>
        /// Defaults to All, so the toggle at index 3 starts switched on.
        /// </summary>
        internal PlatformType curPlatformType = PlatformType.All;
        public Toggle[] platformToggles;
        public Button enterBtn;
        public Dropdown targetFolderDP; // 在编辑器Courses下的资源包输出目录
        public string targetFoldersNameListUrl = "";
        /// <summary>
        /// ids and cnNames are filled together from the same XML items, so position k in both lists
        /// belongs to one item.
        /// </summary>
        private List<string> ids = new List<string>();
        private List<string> cnNames = new List<string>();
        public string prefix = "";


        public InputField iconPathIF;
        public string iconPath;

        private void Start()
        {
            for (int i = 0, len = platformToggles.Length; i < len; i++)
            {
                // Copies the loop index so each listener keeps its own value; the shared for-loop
                // variable would read as len in every callback.
                var itemp = i;
                if (itemp == (int)curPlatformType)
                {
                    // 让working unity编辑器初始化时，匹配到目标设置端
                    platformToggles[i].SetIsOnWithoutNotify(true);
                }
                else
                {
                    // SetIsOnWithoutNotify changes the shown state without firing onValueChanged,
                    // so this sync cannot overwrite curPlatformType.
                    platformToggles[i].SetIsOnWithoutNotify(false);
                }

                platformToggles[i].onValueChanged.AddListener(delegate(bool b)
                {
                    // Only a toggle being switched on updates the choice; the false event from the
                    // one being switched off is ignored, so the last toggle turned on wins.
                    if (b)
                    {
                        curPlatformType = (PlatformType)itemp;
                    }
                });
            }

            StartCoroutine(GetTargetFoldersNamesList());

            // Stays locked until the folder list has loaded; if the request fails, it is never
            // unlocked.
            targetFolderDP.interactable = false;
            iconPathIF.onValueChanged.AddListener(delegate(string str)
            {
                iconPath = str;
            });
        }

        private IEnumerator GetTargetFoldersNamesList()
        {
            using (UnityWebRequest uwr = UnityWebRequest.Get(targetFoldersNameListUrl))
            {
                yield return uwr.SendWebRequest();
                // 检查是否有错误
                if (uwr.isNetworkError || uwr.isHttpError)
                {
                    TipsWinManager.Instance.ShowTips("预设目录列表拉取错误。", 0f);
                }
                else
                {
                    XmlDocument xDoc = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external DTDs or entities named in
                    // the downloaded text.
                    xDoc.XmlResolver = null;
                    xDoc.LoadXml(uwr.downloadHandler.text);
                    // 返回根节点的内容
                    var xList = xDoc.SelectNodes("Root/Item");
                    // Expects Item elements under Root, each with url and name attributes; a
                    // missing attribute makes reading Value throw and leaves the lists partly
                    // filled and the dropdown empty.
                    if (xList != null && xList.Count > 0)
                    {
                        for (int i = 0, len = xList.Count; i < len; i++)
                        {
                            ids.Add(xList[i].Attributes["url"].Value);
                            cnNames.Add(xList[i].Attributes["name"].Value);
                        }

                        targetFolderDP.AddOptions(cnNames);
                        targetFolderDP.interactable = true;

                        targetFolderDP.onValueChanged.AddListener(delegate(int i)
                        {
                            // Index 0 clears prefix; any other index i joins the fixed courses
                            // folder literal with ids[i], so i = 2 gives that folder combined with
                            // the third item's url.
                            if (i == 0)
                            {
                                prefix = "";
                            }
                            else
                            {
                                prefix = Path.Combine("[CYVERIX]Courses", ids[i]);
                            }
                        });
                    }
                }
            }
        }

        private void Update()
        {
        }

        internal void SelectPlatform(Action eventActionAfterSelecting)
        {
            // Clearing first means repeated calls leave only the latest action on the button.
            enterBtn.onClick.RemoveAllListeners();
            enterBtn.onClick.AddListener(delegate()
            {
                // The action runs before the panel is deactivated; showing the panel again
                // triggers OnEnable's resync.
                eventActionAfterSelecting.Invoke();
                this.gameObject.SetActive(false);
            });
        }

        private void OnEnable()
        {
            // Runs on every activation, and before Start the first time, so a reopened panel shows
            // curPlatformType again.
            for (int i = 0, len = platformToggles.Length; i < len; i++)
            {
                if (i == (int)curPlatformType)
                {
                    // 让working unity编辑器初始化时，匹配到目标设置端
                    platformToggles[i].SetIsOnWithoutNotify(true);
                }
                else
                {
                    platformToggles[i].SetIsOnWithoutNotify(false);
                }
            }
        }
    }
}
