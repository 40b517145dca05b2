/*
 * Lists project packages (.zip and .unitypackage) as rows in a Unity UI list, first from a remote
 * text list and then from files under StreamingAssets, and lets the user download remote ones and
 * export or delete local ones. Start builds the list URL and runs ShowRemotePackages. That method
 * makes one row per listed file and has each row's FileDownloader check for a local copy. After
 * every check has reported back, ShowLocalProjects adds rows for local files whose names were not
 * in the remote list. Exporting opens a folder dialog, streams the file into the chosen folder
 * with DownLoadRemotePackage, then opens that folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;




public class PluginWindow : MonoBehaviour
{
    /// <summary>
    /// Subfolder of Application.streamingAssetsPath that is scanned for local packages and that
    /// remote downloads are saved into.
    /// </summary>
    [SerializeField]private string projectPath = "ISVRProjects";
    public RectTransform prjScrollView;
    public RectTransform prjBtnsParent;
    public Sprite zipSprite;
    public Sprite upkSprite;
    /// <summary>
    /// Row template. Its children are looked up by name (LocalBtn, RemoteBtn, Text, Slider,
    /// RemoveBtn), so renaming one makes Find return null and the lookups throw.
    /// </summary>
    public RectTransform packagePrefab;

    internal string remotePackageConfigPath = "";
    /// <summary>
    /// Names of files from the remote list. They are filled before ShowLocalProjects runs, so a
    /// local file with the same name is not listed twice.
    /// </summary>
    List<string> remotePrjsNamesList = new List<string>();
    List<string> remoteUPKsNamesList = new List<string>();

    public Text tipText;
    public const string tipsStr = "编辑方式B：保存插件到本地，新建Unity工程，安装PostProcessing包，导入StandardAssetsTotal.unitypackage，再导入ISVREditor包，根据帮助文档进行编辑";

    void Awake()
    {
    }

    void Start()
    {
        remotePackageConfigPath = "http://" + HMXR_Authorization.AuthorizationManager.Instance.serverIP + (HMXR_Authorization.AuthorizationManager.Instance.serverPort == "" ? "" : (":" + HMXR_Authorization.AuthorizationManager.Instance.serverPort)) + "/" + HMXR_Authorization.AuthorizationManager.Instance.isvrPrjConfigPath;
        Debug.Log("remotePackageConfigPath:" + remotePackageConfigPath);
        // Local rows are added only from the completion callback, because the duplicate check
        // needs remotePrjsNamesList to be complete.
        StartCoroutine(ShowRemotePackages(remotePackageConfigPath, () =>
        {
            ShowLocalProjects();
        }));
    }

    private void ShowLocalProjects()
    {
        // Only files directly in this folder are scanned. If the folder does not exist, no local
        // rows appear.
        DirectoryInfo dir = new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, projectPath));
        if (dir.Exists)
        {
            FileInfo[] Files = dir.GetFiles();
            foreach (var item in Files)
            {
                // The extension match is case-sensitive, so a file ending in ".ZIP" is ignored.
                if (item.Extension == ".zip" || item.Extension == ".unitypackage")
                {
                    // A name already shown as a remote row is skipped, since that row handles its
                    // local copy.
                    if (remotePrjsNamesList.Contains(item.Name) == false)
                    {
                        AddProject(item.FullName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a row for a file that exists only locally. The remote button is removed and the
    /// progress slider stays hidden until an export starts.
    /// </summary>
    private RectTransform AddProject(string _fullPath)
    {
        var ext = Path.GetExtension(_fullPath);
        RectTransform rt = Instantiate(packagePrefab, prjBtnsParent);
        Destroy(rt.Find("RemoteBtn").gameObject);
        RectTransform localRT = rt.Find("LocalBtn").GetComponent<RectTransform>();
        Button localBtn = localRT.GetComponent<Button>();
        localBtn.GetComponent<Image>().sprite = (ext == ".unitypackage") ? upkSprite : zipSprite;
        localBtn.transform.Find("Text").GetComponent<Text>().text = Path.GetFileNameWithoutExtension(_fullPath);
        localRT.Find("Slider").gameObject.SetActive(false);

        localBtn.onClick.AddListener(() =>
        {
            //导出工程 SaveStreamingAssetsPackageToLocal(文件绝对路径,UI界面)
            SaveStreamingAssetsPackageToLocal(_fullPath, localRT);
        });
        // After confirmation, the row and the file on disk are both removed.
        localRT.Find("RemoveBtn").GetComponent<Button>().onClick.AddListener(() =>
        {
            MsgWinManager.Instance.ShowMsg("确定删除该文件么？", "确定删除", () =>
            {
                Destroy(rt.gameObject);
                File.Delete(_fullPath);
            });
        });


        return rt;
    }

    private IEnumerator ShowRemotePackages(string uri, System.Action loadedAction)
    {
        // Defers the request to the next frame.
        yield return 0;
        Debug.Log("uri:" + uri);
        int countCheckedRemotePackage = 1;
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            // Request and wait for webRequest
            yield return webRequest.SendWebRequest();

            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                Debug.Log("Download Error: " + webRequest.error);
                countCheckedRemotePackage = 0;
            }
            else
            {
                // Show results as text
                string text = webRequest.downloadHandler.text;
                Debug.Log("Received: " + text);
                // Entries must be separated by CRLF. A list saved with bare LF comes back as one
                // entry; empty entries, such as the one after a trailing CRLF, get no row.
                string[] strArray = text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                countCheckedRemotePackage = strArray.Length;
                Debug.Log("远程版本总数：" + countCheckedRemotePackage);
                for (int i = 0; i < strArray.Length; i++)
                {
                    string _path = strArray[i];
                    // Backslashes are normalized so Path.GetFileName takes the last segment on
                    // every platform. For example, "Packs\\A.zip" becomes "A.zip".
                    _path = _path.Replace("\\", "/");

                    string fileName = Path.GetFileName(_path);
                    // Any entry containing ".unitypackage" anywhere gets the package sprite. Every
                    // other entry is shown with the zip sprite.
                    bool isUnityPackage = _path.Contains(".unitypackage"); //true:.unitypackage  false:.zip

                    //检查输出地址是否正确
                    _path = uri.Replace("Config.txt", fileName);
                    Debug.Log("远程地址：" + _path);
                    var localPath = Application.streamingAssetsPath + "/" + projectPath + "/" + fileName;
                    RectTransform rt = Instantiate(packagePrefab, prjBtnsParent);
                    // A name repeated in the list still gets one row per entry, but it is stored
                    // only once.
                    if (!remotePrjsNamesList.Contains(fileName)) remotePrjsNamesList.Add(fileName);

                    Button localBtn = rt.Find("LocalBtn").GetComponent<Button>();
                    localBtn.GetComponent<Image>().sprite = (isUnityPackage == false) ? zipSprite : upkSprite;
                    localBtn.transform.Find("Text").GetComponent<Text>().text = Path.GetFileNameWithoutExtension(fileName);
                    // The local button stays hidden until the check below reports that the file is
                    // fully present.
                    localBtn.gameObject.SetActive(false);

                    Button remoteBtn = rt.Find("RemoteBtn").GetComponent<Button>();
                    remoteBtn.GetComponent<Image>().sprite = (isUnityPackage == false) ? zipSprite : upkSprite;
                    remoteBtn.transform.Find("Text").GetComponent<Text>().text = Path.GetFileNameWithoutExtension(fileName);

                    FileDownloader fileDownloader = remoteBtn.GetComponent<FileDownloader>();
                    if (fileDownloader != null)
                    {
                        // The callback gets a result, the local path and the row. A result of 1
                        // leads to the local-file branch, 0 hides the slider, and any other value
                        // is shown as partial progress.
                        StartCoroutine(fileDownloader.CheckUnloadedRemotePackage(_path, localPath, rt, (result, path, ui) =>
                        {
                            countCheckedRemotePackage--;
                            path = path.Replace("\\", "/");
                            this.GetName(path);
                            // The file is present, so the remote button is swapped for a local
                            // button wired for export and deletion.
                            if (result == 1.0f)
                            {
                                Destroy(rt.Find("RemoteBtn").gameObject);

                                Transform local = ui.Find("LocalBtn");
                                local.gameObject.SetActive(true);
                                ui.Find("LocalBtn/Slider").gameObject.SetActive(false);
                                ui.Find("LocalBtn").GetComponent<Button>().onClick.AddListener(() =>
                                {
                                    this.SaveStreamingAssetsPackageToLocal(path, ui);
                                });

                                // Here the remove button is taken as the third child of LocalBtn,
                                // while the download-completion path finds it by the name
                                // RemoveBtn.
                                local.GetChild(2).GetComponent<Button>().onClick.AddListener(() =>
                                {
                                    MsgWinManager.Instance.ShowMsg("确定删除该插件么？", "确定删除", () =>
                                    {
                                        Destroy(rt.gameObject);
                                        File.Delete(path);
                                    });
                                }); ;
                            }
                            else
                            {


                                // The file is absent or partial, so the remote button stays and
                                // its slider reflects the reported fraction.
                                Slider pSlider = ui.Find("RemoteBtn/Slider").GetComponent<Slider>();
                                if (result == 0.0f)
                                {
                                    //远程
                                    pSlider.SetValueWithoutNotify(0);
                                    pSlider.GetComponentInChildren<Text>().text = 0.ToString();
                                    pSlider.gameObject.SetActive(false);

                                }
                                else
                                {
                                    pSlider.SetValueWithoutNotify(result);
                                    // A result of 0.374 is shown as "37%".
                                    pSlider.GetComponentInChildren<Text>().text = Mathf.RoundToInt(result * 100) + "%";
                                    pSlider.gameObject.SetActive(true);
                                }
                                // Clicking the remote button starts a download into the
                                // StreamingAssets path. The slider is made non-interactable so it
                                // only displays progress.
                                ui.Find("RemoteBtn").GetComponent<Button>().onClick.AddListener(() =>
                                {
                                    pSlider.gameObject.SetActive(true);
                                    pSlider.interactable = false;




                                    FileDownloader remoteDownloader = ui.Find("RemoteBtn").GetComponent<FileDownloader>();
                                    // The loading flag, together with the button being disabled
                                    // below, keeps a second download of the same row from
                                    // starting.
                                    if (remoteDownloader != null && remoteDownloader.loading == false)
                                    {
                                        // This runs the FileDownloader component's download, not
                                        // the private method of the same name in this class.
                                        StartCoroutine(remoteDownloader.DownLoadRemotePackage(_path, path, pSlider,
                                            () => {
                                                // On completion, the row gets the same switch to
                                                // local export and delete buttons as when a local
                                                // copy was found at check time.
                                                Destroy(rt.Find("RemoteBtn").gameObject);
                                                Transform local = ui.Find("LocalBtn");
                                                local.gameObject.SetActive(true);
                                                ui.Find("LocalBtn/Slider").gameObject.SetActive(false);
                                                ui.Find("LocalBtn").GetComponent<Button>().onClick.AddListener(() =>
                                                {
                                                    this.SaveStreamingAssetsPackageToLocal(path, rt);
                                                });





                                                local.Find("RemoveBtn").GetComponent<Button>().onClick.AddListener(() =>
                                                {
                                                    MsgWinManager.Instance.ShowMsg("确定删除该插件么？", "确定删除", () =>
                                                    {
                                                        Destroy(rt.gameObject);
                                                        File.Delete(path);
                                                    });
                                                });
                                            }));
                                        // The button is disabled once a download has started, so
                                        // repeated clicks do nothing.
                                        ui.Find("RemoteBtn").GetComponent<Button>().interactable = false;
                                    }
                                });
                            }
                        }));
                    }
                }
            }
        }
        // Counts down once per remote entry as each check callback runs, so local packages are
        // listed only after every remote row exists. On a network or HTTP error the count is zero
        // and the local list shows at once. If a FileDownloader is absent or a callback never
        // fires, the count stays above zero and loadedAction never runs.
        while (countCheckedRemotePackage > 0)
        {
            yield return 0;
        }
        // Runs only after the countdown reaches zero.
        loadedAction?.Invoke();
    }

    /// <summary>
    /// Returns the text after the last '/'. For example, "a/b/c.zip" gives "c.zip", and a path
    /// ending in '/' gives "".
    /// </summary>
    string GetName(string _path)
    {
        string[] strArray = _path.Split('/');
        if (strArray.Length == 0) return "";
        return strArray[strArray.Length - 1];
    }

    /// <summary>
    /// Streams straight to a file through DownloadHandlerFile and updates the slider every frame.
    /// After a network or HTTP error the error is logged and loadedAction does not run.
    /// </summary>
    IEnumerator DownLoadRemotePackage(string uri, string downloadFileName, Slider sliderProgress, Action loadedAction)
    {
        using (var downloader = UnityWebRequest.Get(uri))
        {
            // The response body is written to downloadFileName rather than kept in memory. Here
            // the source is a file path passed in by SaveStreamingAssetsPackageToTarget.
            downloader.downloadHandler = new DownloadHandlerFile(downloadFileName);
            print("开始下载");
            // The request is not yielded on, so the loop below can poll progress on every frame
            // until it finishes.
            downloader.SendWebRequest();
            print("同步进度条");


            while (!downloader.isDone)
            {
                sliderProgress.value = downloader.downloadProgress;
                sliderProgress.GetComponentInChildren<Text>().text = Mathf.RoundToInt(downloader.downloadProgress * 100f) + "%";
                yield return 0;
            }

            // After an error, the slider keeps its last value and stays visible, because hiding it
            // happens only in loadedAction.
            if (downloader.isNetworkError || downloader.isHttpError)
            {
                Debug.LogError(downloader.error);
                yield break;
            }
            else
            {
                print("下载结束");
                sliderProgress.value = 1.0f;
                sliderProgress.GetComponentInChildren<Text>().text = 100.ToString() + "%";
            }
        }

        yield return 0;
        // The callback runs one frame after the request has been disposed.
        loadedAction?.Invoke();
    }

    private void SaveStreamingAssetsPackageToLocal(string srcUrl, RectTransform uiRectTran)
    {
        // The true argument asks for a folder rather than a file name, so the callback receives
        // the target directory. Cancelling passes null and nothing happens.
        SimpleFileBrowser.FileBrowser.ShowSaveDialog((targetUrl) =>
        {
            SaveStreamingAssetsPackageToTarget(srcUrl, targetUrl, uiRectTran);

        }, null, true, Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "导出插件到本地", "保存");
    }

    /// <summary>
    /// Refuses to overwrite a file, then copies srcUrl into targetFolder with a progress slider on
    /// the row and opens the folder when the copy is done.
    /// </summary>
    private void SaveStreamingAssetsPackageToTarget(string srcUrl, string targetFolder, RectTransform uiRectTran)
    {
        Debug.LogFormat("将{0}文件，保存到{1}地址内。", srcUrl, targetFolder);

        DirectoryInfo targetDInfo = new DirectoryInfo(targetFolder);
        FileInfo srcFInfo = new FileInfo(srcUrl);
        // GetFiles throws if targetFolder does not exist.
        FileInfo[] allTargetFInfo = targetDInfo.GetFiles();
        bool hasSameNameFile = false;
        foreach (var item in allTargetFInfo)
        {
            // The name comparison is case-sensitive.
            if (item.Name == srcFInfo.Name)
            {
                hasSameNameFile = true;
                break;
            }
        }
        if (hasSameNameFile)
        {
            // An existing file with the same name stops the export; it is never replaced.
            TipsWinManager.Instance.ShowTips("已存在同名文件");
            return;
        }

        if (srcFInfo.Exists)
        {
            // The row's first slider is used, including an inactive one, and it is shown for the
            // duration of the copy.
            Slider slider = uiRectTran.GetComponentInChildren<Slider>(true);
            slider.gameObject.SetActive(true);
            string tarFInfoPath = Path.Combine(targetFolder, srcFInfo.Name);
            StartCoroutine(DownLoadRemotePackage(srcUrl, tarFInfoPath, slider, () =>
            {
                slider.SetValueWithoutNotify(1.0f);
                slider.gameObject.SetActive(false);
                // After the copy, the target folder is opened through the system handler for the
                // path.
                Application.OpenURL(targetFolder);
            }));
        }
        else
        {
            // A missing source file is only logged, and the slider is not shown.
            Debug.Log("源文件不存在");
        }
    }
}
