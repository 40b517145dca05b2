/*
 * Checks a server for newer builds of this program, lists them in a fading update window,
 * downloads their packages and installs one by writing a batch script that copies the extracted
 * files over the install folder and restarts the program. Awake sets up paths and the downloader,
 * and Start wires the buttons and hides the window. Update then starts one automatic check once
 * the authorization manager has a server IP, while CheckUpdate runs a manual check from a button.
 * LoadVersionInfo reads an XML version list and filters it through IsNewVersion against
 * curVersionID and a skipped version kept in PlayerPrefs. It builds one item per newer version,
 * and each item's buttons drive FileDownloader and ReplaceSoftware.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Xml;
using UnityEngine.Networking;
using HMXR_Authorization;

public class UpdateManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened instance.
    /// </summary>
    public static UpdateManager Instance;
    /// <summary>
    /// PlayerPrefs key under which IgnoreCurVersion stores the version the user chose to skip.
    /// </summary>
    const string ignoreVersionIDKey = "IgnoreVersionID";

    /// <summary>
    /// Loaded from PlayerPrefs in Start; empty means no version is skipped.
    /// </summary>
    string ignoreVersionID = "";
    /// <summary>
    /// Expected as three dot-separated integers, e.g. "1.2.3", which ParseCurVersion splits into
    /// versionL1..versionL3.
    /// </summary>
    public string curVersionID = "";

    /// <summary>
    /// Matched against the type attribute of Version nodes in the config; if empty, the config is
    /// downloaded and parsed but nothing is listed or shown.
    /// </summary>
    public string softwareKey = "";

    /// <summary>
    /// 远程服务器上最新的版本号
    /// </summary>
    string remoteVersionID = "";
    string serverStaticUrlRoot = "";

    /// <summary>
    /// Folder named "Update" beside the install folder; packages are downloaded and extracted here.
    /// </summary>
    string localUpdateFolder = "";
    /// <summary>
    /// Install folder: the parent of the data folder, which the batch script overwrites.
    /// </summary>
    string curApplicationFolder = "";
    
    /// <summary>
    /// Parsed parts of curVersionID, compared in order by IsNewVersion.
    /// </summary>
    private int versionL1 = 0;
    private int versionL2 = 0;
    private int versionL3 = 0;

    CanvasGroup canvasGroup;
    public Button ignoreBtn;
    public Button nextTimeBtn;
    public Button closeBtn;

    public RectTransform versionItemPrefab;
    public RectTransform versionItemsParent;

    /// <summary>
    /// Set only once a check has actually started; while the server IP is empty it stays false and
    /// Update keeps retrying every frame.
    /// </summary>
    private bool versionChecked = false;

    private FileDownloader fileDownloader;
    private Coroutine downloadCoroutine;

    /// <summary>
    /// With a dataPath of ".../App/App_Data", curApplicationFolder becomes ".../App" and
    /// localUpdateFolder ".../Update". On other platforms the object is deactivated, so Start and
    /// Update do not run.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            Instance = null;
        }
        Instance = this;
        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.WindowsPlayer)
        {
            gameObject.SetActive(false);
        }

        fileDownloader = GetComponent<FileDownloader>();
        if (fileDownloader == null)
        {
            fileDownloader = gameObject.AddComponent<FileDownloader>();
        }
        curApplicationFolder = Path.GetDirectoryName(Application.dataPath);

        // Two levels up from dataPath, so the update folder sits outside the folder the batch
        // script copies over.
        localUpdateFolder = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Application.dataPath)), "Update");
        DirectoryInfo dir = new DirectoryInfo(localUpdateFolder);
        if (!dir.Exists)
        {
            dir.Create();
        }

        Debug.Log("curVersionID:" + curVersionID);
    }

    /// <summary>
    /// canvasGroup is first assigned here, and ShowWindow and CloseWindow both depend on it; the
    /// window starts hidden with no fade.
    /// </summary>
    void Start()
    {
        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.WindowsPlayer)
        {
            return;
        }
        ignoreVersionID = PlayerPrefs.GetString(ignoreVersionIDKey, "");
        closeBtn.onClick.AddListener(() =>
        {
            CloseWindow();
        });
        nextTimeBtn.onClick.AddListener(() =>
        {
            CloseWindow();
        });
        ignoreBtn.onClick.AddListener(IgnoreCurVersion);

        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        CloseWindow(true);
    }

    /// <summary>
    /// If curVersionID is empty or does not have exactly three parts, versionL1..versionL3 keep
    /// their earlier values (zero at first), so any three-part remote id above 0.0.0 that differs
    /// from curVersionID counts as newer. int.Parse throws on a non-numeric part.
    /// </summary>
    private void ParseCurVersion()
    {
        if (!string.IsNullOrEmpty(curVersionID))
        {
            string[] versionStrs = curVersionID.Split('.');
            if (versionStrs.Length == 3)
            {
                versionL1 = int.Parse(versionStrs[0]);
                versionL2 = int.Parse(versionStrs[1]);
                versionL3 = int.Parse(versionStrs[2]);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.WindowsPlayer)
        {
            return;
        }
        // The automatic check passes ignoreIgnoreVersion as true, so the skipped version stays
        // hidden.
        if (!versionChecked)
        {
            CheckNewestVersion();
        }
    }

    /// <summary>
    /// Passes false so the skipped version is listed too and a tip appears when nothing is newer;
    /// the button is re-enabled only from the check's completion callback.
    /// </summary>
    public void CheckUpdate(Button callButton)
    {
        callButton.interactable = false;
        CheckNewestVersion(false, () =>
        {
            callButton.interactable = true;
        });
    }


    public void CheckNewestVersion(bool ignoreIgnoreVersion = true, Action checkedAction = null)
    {
        if (!string.IsNullOrEmpty(AuthorizationManager.Instance.serverIP))
        {
            serverStaticUrlRoot = "http://" + AuthorizationManager.Instance.serverIP + (AuthorizationManager.Instance.serverPort == "" ? "" : (":" + AuthorizationManager.Instance.serverPort)) + "/";
            ParseCurVersion();
            StartCoroutine(LoadVersionInfo(ignoreIgnoreVersion, checkedAction));
            versionChecked = true;
        }
    }

    /// <summary>
    /// On an HTTP or network error the response is only logged. checkedAction runs after either
    /// branch once the request completes.
    /// </summary>
    IEnumerator LoadVersionInfo(bool ignoreIgnoreVersion = true, Action checkedAction = null)
    {
        string newestRemoteUrl = Path.Combine(serverStaticUrlRoot, "Static/DownloadPage/Softwares/VersionConfig.xml");

        Debug.Log("newestRemoteUrl:" + newestRemoteUrl);

        using (UnityWebRequest uwr = UnityWebRequest.Get(newestRemoteUrl))
        {
            yield return uwr.SendWebRequest();
            if (uwr.isHttpError || uwr.isNetworkError)
            {
                Debug.Log("远程文件加载错误：" + uwr.error);
            }
            else
            {
                Debug.Log("uwr.downloadHandler.text:" + uwr.downloadHandler.text);
                XmlDocument versionConfigDoc = new XmlDocument();
                // With no resolver, external resources such as DTDs referenced by the document are
                // not fetched while loading.
                versionConfigDoc.XmlResolver = null;
                versionConfigDoc.LoadXml(uwr.downloadHandler.text);
                if (!string.IsNullOrEmpty(softwareKey))
                {
                    XmlNodeList _versionXmlNodeList = versionConfigDoc.SelectNodes("Root/Version[@type='" + softwareKey + "']");
                    bool foundNewVersion = false;

                    // Items left from an earlier check are kept as they are: the window is shown
                    // again without re-reading the versions.
                    if (versionItemsParent.childCount == 0)
                    {
                        if (_versionXmlNodeList != null)
                        {
                            for (int i = 0; i < _versionXmlNodeList.Count; i++)
                            {
                                XmlElement _versionXmlNode = _versionXmlNodeList[i] as XmlElement;
                                string _id = _versionXmlNode.GetAttribute("id");
                                // Every remote id that differs from the current one and passes
                                // IsNewVersion gets an item. remoteVersionID ends up as the last
                                // such id in document order, and that is the id the Ignore button
                                // stores.
                                if (_id != curVersionID && IsNewVersion(_id, ignoreIgnoreVersion))
                                {

                                    foundNewVersion = true;

                                    remoteVersionID = _id;

                                    // The url attribute is relative to the server root. The local
                                    // path keeps only the file name, placed inside the update
                                    // folder.
                                    string _remoteUrl = Path.Combine(serverStaticUrlRoot, _versionXmlNode.GetAttribute("url"));
                                    string versionInfo = _versionXmlNode.InnerText;
                                    string _localUrl = Path.Combine(localUpdateFolder, Path.GetFileName(_remoteUrl));
                                    RectTransform item = Instantiate(versionItemPrefab, versionItemsParent);
                                    item.Find("Title/IDText").GetComponent<Text>().text = _id;
                                    item.Find("Text").GetComponent<Text>().text = versionInfo;
                                    Button installBtn = item.Find("Title/InstallBtn").GetComponent<Button>();
                                    Button downloadBtn = item.Find("Title/DownloadBtn").GetComponent<Button>();
                                    Image progressImage = downloadBtn.transform.Find("Image").GetComponent<Image>();
                                    Text downloadText = downloadBtn.transform.Find("Text").GetComponent<Text>();
                                    installBtn.gameObject.SetActive(false);
                                    downloadBtn.gameObject.SetActive(false);
                                    // When the callback's first value is exactly 1, the item
                                    // switches to Install; any other value shows Download instead.
                                    StartCoroutine(fileDownloader.CheckUnloadedRemotePackage(
                                        _remoteUrl,
                                        _localUrl,
                                        item,
                                        // 回调
                                        (float f, string s, RectTransform rtT) =>
                                        {
                                            if (f == 1)
                                            {
                                                downloadBtn.gameObject.SetActive(false);
                                                installBtn.gameObject.SetActive(true);
                                                installBtn.onClick.AddListener(() =>
                                                {
                                                    StartCoroutine(ReplaceSoftware(_id, _remoteUrl, _localUrl));
                                                });
                                            }
                                            else
                                            {
                                                installBtn.gameObject.SetActive(false);
                                                downloadBtn.gameObject.SetActive(true);
                                                downloadBtn.onClick.AddListener(() =>
                                                {
                                                    downloadBtn.interactable = false;
                                                    progressImage.gameObject.SetActive(true);
                                                    // The progress callback takes values from 0 to 1,
                                                    // fills the image and shows a rounded percentage,
                                                    // e.g. 0.456 becomes "46%". Completion swaps the
                                                    // item to Install. The string callback restores the
                                                    // label and re-enables the button so the download
                                                    // can be tried again.
                                                    StartCoroutine(fileDownloader.DownLoadRemotePackage(
                                                        _remoteUrl,
                                                        _localUrl,
                                                        () =>
                                                       {
                                                           downloadBtn.gameObject.SetActive(false);
                                                           installBtn.gameObject.SetActive(true);
                                                           installBtn.onClick.AddListener(() =>
                                                           {
                                                               StartCoroutine(ReplaceSoftware(_id, _remoteUrl, _localUrl));
                                                           });
                                                       },
                                                        (float fT) =>
                                                        {
                                                            progressImage.fillAmount = fT;
                                                            downloadText.text = Mathf.RoundToInt(fT * 100).ToString() + "%";
                                                        },
                                                        (string str) =>
                                                        {
                                                            downloadText.text = "下载";
                                                            downloadBtn.interactable = true;
                                                        })
                                                        );
                                                });
                                            }
                                        }
                                        ));
                                }
                            }
                            // Requires an UpdateLayout on versionItemsParent and runs after all
                            // items for this check are created.
                            versionItemsParent.GetComponent<UpdateLayout>().Refresh(true);
                        }

                        // When nothing is newer, a manual check closes the window and shows a tip,
                        // while an automatic check stays silent.
                        if (foundNewVersion)
                        {
                            ShowWindow();
                        }
                        else if (!ignoreIgnoreVersion)
                        {
                            CloseWindow();
                            TipsWinManager.Instance.ShowTips("没有更新的版本，有了一定第一时间通知你。");
                        }
                    }
                    else
                    {
                        ShowWindow();
                    }
                }
            }
            checkedAction?.Invoke();
        }
    }

    /// <summary>
    /// Compares major, then minor, then patch against the current version. With 1.2.3 as current:
    /// "2.0.0" and "1.3.0" return true, while "1.2.3" and "1.1.9" return false. Ids without exactly
    /// three parts return false, and non-numeric parts throw.
    /// </summary>
    private bool IsNewVersion(string _id, bool ignoreIgnoreVersion)
    {
        if (ignoreIgnoreVersion)
        {
            if (_id == ignoreVersionID && ignoreVersionID != "")
            {
                return false;
            }
        }
        string[] versionStrs = _id.Split('.');
        if (versionStrs.Length == 3)
        {
            int L1 = int.Parse(versionStrs[0]);
            int L2 = int.Parse(versionStrs[1]);
            int L3 = int.Parse(versionStrs[2]);
            if (L1 > versionL1)
            {
                return true;
            }
            else if (L1 == versionL1)
            {
                if (L2 > versionL2)
                {
                    return true;
                }
                else if (L2 == versionL2)
                {
                    if (L3 > versionL3)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Waits 0.3 s after showing the waiting tip, then extracts the package and writes
    /// "&lt;id&gt;.bat" into the update folder. If either step throws, the tip is cancelled, a
    /// permissions hint is shown and the coroutine stops.
    /// </summary>
    IEnumerator ReplaceSoftware(string _id, string _remoteUrl, string _localUrl)
    {
        //  解压软件
        TipsWinManager.Instance.ShowDyEllipsisTipsNeedCancel("正在解压安装包……请稍候……");
        yield return new WaitForSeconds(0.3f);
        // Example: a package ".../Update/pkg.zip" and an install folder ".../App" give
        // ".../Update/App".
        string unzipTargetUrl = Path.Combine(Path.GetDirectoryName(_localUrl), Path.GetFileName(curApplicationFolder));
        string batUrl = Path.Combine(localUpdateFolder, _id + ".bat");
        try
        {
            Debug.Log("unzipTargetUrl:" + unzipTargetUrl);

            Util_Zip.ExtractZip(_localUrl, unzipTargetUrl);
            // The Windows batch script waits 3 s so the program can exit, then copies the
            // extracted tree over the install folder, overwriting files. It then deletes the
            // extracted folder, starts productName.exe from the install folder and deletes itself
            // through %0.
            string batStrings =
                @"@echo off 
timeout /t 3 
xcopy /y /s /e /v """ + unzipTargetUrl + @"\"" """ + curApplicationFolder + @"\""
timeout /t 1
del /s /q """ + unzipTargetUrl + @"""
rd /s /q """ + unzipTargetUrl + @"""
timeout /t 1
echo Starting Program...
start """ + Path.Combine(curApplicationFolder, Application.productName + ".exe") + @"""
echo finish.
del %0
exit";

            File.WriteAllText(batUrl, batStrings);
        }
        catch (Exception e)
        {
            Debug.Log("程序安装位置可能存在读写权限问题，请尝试将整个程序拷贝到D:/Program Files/TeachForward文件夹下,再尝试。" + e.Message);
            TipsWinManager.Instance.CancelDyEllipsisTips();
            TipsWinManager.Instance.ShowTips("程序安装位置可能存在读写权限问题，请尝试将整个程序拷贝到D:/Program Files/TeachForward文件夹下,再尝试。");
            yield break;
        }
        // Waits one frame before swapping the waiting tip for the confirmation message.
        yield return 0;

        TipsWinManager.Instance.CancelDyEllipsisTips();
        // On confirm, the program opens the script and then quits at once; the script's opening
        // timeout is what gives the process time to exit before its files are replaced.
        MsgWinManager.Instance.ShowMsg("是否立刻安装？立刻安装将会自动关闭并卸载当前版本程序。", "确定", () =>
        {
            Application.OpenURL(batUrl);
            Application.Quit();
        });
    }

    /// <summary>
    /// Only one skipped id is kept, and a new choice replaces the old one. Automatic checks then
    /// hide that id, but manual checks still list it.
    /// </summary>
    private void IgnoreCurVersion()
    {
        // 存储忽略的版本
        if (!string.IsNullOrEmpty(remoteVersionID))
        {
            PlayerPrefs.SetString(ignoreVersionIDKey, remoteVersionID);
            ignoreVersionID = remoteVersionID;
        }
        CloseWindow();
    }

    /// <summary>
    /// Input is enabled immediately while the alpha fades in over 0.3 s.
    /// </summary>
    private void ShowWindow()
    {
        canvasGroup.DOFade(1, 0.3f);
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }

    /// <summary>
    /// Input is disabled at once. The fade-out takes 0.3 s unless immediately is true, in which
    /// case alpha drops straight to zero.
    /// </summary>
    private void CloseWindow(bool immediately = false)
    {
        if (immediately)
        {
            canvasGroup.alpha = 0;
        }
        else
        {
            canvasGroup.DOFade(0, 0.3f);
        }
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }
}
