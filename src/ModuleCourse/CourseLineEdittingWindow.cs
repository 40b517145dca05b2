/*
 * Drives a Unity editor window for building a course line: an XML file whose courseLine root lists
 * src entries, with one UI row per source. Creating and opening both clear the window, build an
 * XmlDocument and a TFEditableCourseLine, and pass the model to InitializeCourseLineUI, which
 * wires the title, intro and import controls and adds a row for each source. Row edits write
 * straight into the in-memory source objects and set haveChanged. Saving first rebuilds the root
 * from curCourseLine.sources, so list order is file order. Source URLs are computed against
 * srcRootFolderPath, which is a chosen library folder or the Srcs folder beside the course line
 * file.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using SimpleFileBrowser;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using System;
using System.Threading;
using GeneralBehaviour;
using Ionic.Zip;

namespace ModuleCourse
{
    /// <summary>
    /// A MonoBehaviour on the window object; quitting deactivates its parent GameObject rather than
    /// this one.
    /// </summary>
    public class CourseLineEdittingWindow : MonoBehaviour
    {
        internal static PlatformType curPlatformType;

        bool haveChanged = false;   //是否有变动
        /// <summary>
        /// Static, so the library choice and its folder outlive this component and are shared by
        /// every instance; Start restores the toggle from this value.
        /// </summary>
        static bool usingSrcLib;
        /// <summary>
        /// When the library is off, this is recomputed from each created or loaded file, so
        /// "D:/x/Math.courseline" gives "D:/x/MathSrcs".
        /// </summary>
        static string srcRootFolderPath;    //资源库路径
        /// <summary>
        /// Full path of the .courseline file that the save button and export write to.
        /// </summary>
        string curCourseLineFullPath;
        TFEditableCourseLine curCourseLine;
        /// <summary>
        /// Null whenever no course line is open; save and folder import check it to decide whether
        /// there is anything to act on.
        /// </summary>
        XmlDocument curCourseLineXDoc;
        /// <summary>
        /// The courseLine element of curCourseLineXDoc; UpdateCourseLinesXDoc rebuilds its children
        /// and attributes before each save.
        /// </summary>
        XmlNode root;

        public RectTransform sourcesPaContent;
        public RectTransform srcItemPrefab;

        public UpdateLayout myCourseUpdateLayout;
        public ShowOrHideBehavior myShowOrHideBehavior;

        [Space(16)]
        public Button backBtn;
        public Button newCourseLineBtn, openCourseLineBtn, saveCourseLineBtn, exportCourseLineBtn, setSrcRootPathBtn;
        public Text srcRootPathtext;
        public Toggle usingSrcLibToggle;
        public InputField titleIF, introIF;

        public Button addSrcBtn, importFromFolderBtn;

        public PlatformSwitcher platformSwitcher;


        /// <summary>
        /// Uses any ShowOrHideBehavior already on the object, otherwise adds an alpha-based one, so
        /// OpenWindow and CloseWindow always have a behaviour to call.
        /// </summary>
        private void Awake()
        {
            myShowOrHideBehavior = GetComponent<ShowOrHideBehavior>();
            if (myShowOrHideBehavior == null)
            {
                myShowOrHideBehavior = gameObject.AddComponent<UIShowHideViaAlpha>();
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            // Each button is wired once here; the handlers read the fields when clicked, so they
            // act on whichever course line is open at that moment.
            backBtn.onClick.AddListener(() =>
            {
                QuitEdittingCourseLine();
            });

            newCourseLineBtn.onClick.AddListener(NewCourseLine);

            openCourseLineBtn.onClick.AddListener(OpenCourseLine);

            saveCourseLineBtn.onClick.AddListener(() =>
            {
                 SaveCourseLine(curCourseLineFullPath);
            });

            // Export first asks for a target platform; the callback exports only when the current
            // file exists on disk, and ExportCourseLinePackage saves before packaging.
            exportCourseLineBtn.onClick.AddListener(() =>
            {
                platformSwitcher.gameObject.SetActive(true);
                platformSwitcher.SelectPlatform(()=> 
                {
                    if (File.Exists(curCourseLineFullPath))
                    {
                        ExportCourseLinePackage(curCourseLineFullPath);
                    }
                    else
                    {
                        Debug.Log("没有需要导出的课程线");
                    }
                });
            });

            // The chosen folder becomes the library root for source URLs computed from then on;
            // UpdateSettingWindow only refreshes the label.
            setSrcRootPathBtn.onClick.AddListener(() =>
            {
                FileBrowser.ShowLoadDialog(
                    (str) =>
                    {
                        srcRootFolderPath = str;

                        UpdateSettingWindow();
                    },
                    null,
                    true,
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop),
                    "选择库文件目录文件夹",
                    "确定")
                    ;
            });

            // Turning the library off leaves srcRootFolderPath as it is; the next create or load
            // replaces it with that file's Srcs folder.
            usingSrcLibToggle.onValueChanged.AddListener((b)=> 
            {
                usingSrcLib = b;
                setSrcRootPathBtn.interactable = usingSrcLib;

                srcRootPathtext.text = srcRootFolderPath;
            });
            // SetIsOnWithoutNotify restores the static choice without running the listener above.
            usingSrcLibToggle.SetIsOnWithoutNotify(usingSrcLib);

            setSrcRootPathBtn.interactable = usingSrcLib;

            srcRootPathtext.text = srcRootFolderPath;

            // SetFilters(true, "") lets any file be picked; the dialog opens in the resource root,
            // and the chosen file becomes a new source appended after the existing rows.
            addSrcBtn.onClick.AddListener(() =>
            {
                FileBrowser.SetFilters(true, "");
                FileBrowser.ShowLoadDialog(
                    (str) =>
                    {
                        AddSrcToCourseLine(str, curCourseLine,sourcesPaContent);
                    },
                    null,
                    false,
                    srcRootFolderPath,
                    "选择要添加的文件",
                    "确定")
                ;
            });

            importFromFolderBtn.onClick.AddListener(OpenDialogForImportingCourseLineFromFolder);

            // The window starts hidden until a course line is created or opened.
            CloseWindow();
        }

        public void NewCourseLine()
        {
            // haveChanged is set by edits and by any rebuild of the up and down buttons, so adding
            // or moving a source also counts as a change; loading and saving clear it.
            if (haveChanged)
            {
                // On Save, the open line is written to its own path before the dialog for the new
                // file appears; on Don't save, the edits are dropped.
                MsgWinManager.Instance.ShowMsg("是否保存当前课程线文件", "保存",
                      "不保存", () =>
                      {
                          SaveCourseLine();
                          NewCourseLineFile();
                      }, () =>
                      {
                          NewCourseLineFile();
                      });
            }
            else
            {
                NewCourseLineFile();
            }

        }

        /// <summary>
        /// The old rows are cleared before the save dialog appears; nothing more happens until the
        /// user confirms a path, at which point CreateCourseLine runs.
        /// </summary>
        private void NewCourseLineFile()
        {
            OpenWindow();

            CloseCourseLine();

            FileBrowser.SetFilters(false, ".courseline");
            FileBrowser.SetDefaultFilter(".courseline");

            FileBrowser.ShowSaveDialog(
                    CreateCourseLine,
                    null,
                    false,
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop),
                    "新建一节课程线",
                    "新建")
                ;
        }
        /// <summary>
        /// Creates the Srcs folder beside the file, then writes a fresh document holding only an
        /// XML declaration and an empty courseLine root. It saves at once, so the file exists on
        /// disk before any edit.
        /// </summary>
        private void CreateCourseLine(string _path)
        {
            CreateCourseLineSrcFolder(_path);
            
            if (usingSrcLib==false)
            {
                srcRootFolderPath = _path.Replace(".courseline", "Srcs");
            }

            Debug.Log("_path:" + _path);

            curCourseLineFullPath = _path;

            curCourseLineXDoc = new XmlDocument();
            XmlDeclaration xmldecl =
                curCourseLineXDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            curCourseLineXDoc.InsertBefore(xmldecl, curCourseLineXDoc.DocumentElement);

            // The root's name starts as the file name, for example "Math" for "Math.courseline".
            // The model below gets the literal name passed to its constructor instead, and the
            // first save writes the model's name over this attribute.
            root = curCourseLineXDoc.CreateElement("courseLine");

            (root as XmlElement).SetAttribute("name", Path.GetFileNameWithoutExtension(_path));
            (root as XmlElement).SetAttribute("intro", "");


            curCourseLineXDoc.AppendChild(root);

            curCourseLine = new TFEditableCourseLine("", "未命名课程线", "", "", null, curCourseLineXDoc);

            CourseEditingUtility.SaveXML(curCourseLineXDoc, curCourseLineFullPath);
            InitializeCourseLineUI(curCourseLine);       
        }

        private void CreateCourseLineSrcFolder(string _path)
        {
            DirectoryInfo srcFolder = new DirectoryInfo(_path.Replace(".courseline", "Srcs"));

            if (!srcFolder.Exists)
            {
                srcFolder.Create();
            }
        }

        /// <summary>
        /// Opens a known file without a dialog, using the same clear-then-load order as the button
        /// version.
        /// </summary>
        internal void OpenCourseLine(string _fullUrl)
        {
            OpenWindow();

            CloseCourseLine();

            LoadCourseLineContent(_fullUrl);
        }

        public void OpenCourseLine()
        {
            OpenWindow();

            CloseCourseLine();

            FileBrowser.SetFilters(false, ".courseline");

            FileBrowser.ShowLoadDialog(
                LoadCourseLineContent,
                null,
                false,
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop),
                "选择要打开的课程线文件",
                "打开")
            ;
        }

        /// <summary>
        /// Reads the whole file synchronously; a missing or unreadable file makes File.ReadAllText
        /// throw after the window has already been cleared.
        /// </summary>
        private void LoadCourseLineContent(string _path)
        {
            if (!usingSrcLib)
            {
                srcRootFolderPath = _path.Replace(".courseline", "Srcs");
            }

            curCourseLineFullPath = _path;

            string courseLineText = File.ReadAllText(curCourseLineFullPath);

            ParseCourseLineContent(courseLineText);
        }

        private void ParseCourseLineContent(string content)
        {
            curCourseLineXDoc = new XmlDocument();
            curCourseLineXDoc.LoadXml(content);

            root = curCourseLineXDoc.SelectSingleNode("courseLine");

            // The root must be named courseLine and carry name and intro attributes; if either is
            // missing, Attributes[...] returns null and .Value throws.
            curCourseLine = new TFEditableCourseLine("", root.Attributes["name"].Value, root.Attributes["intro"].Value, "", null, curCourseLineXDoc);


            XmlNodeList srcs = root.SelectNodes("src");

            for (int i = 0, count = srcs.Count; i < count; i++)
            {
                // Each src needs id, name, url and para. sys is optional and counts as true only
                // when it reads "true" in any letter case, so "True" gives true, while "yes" or a
                // missing attribute gives false. The new object is not kept here; the rows are
                // later built from curCourseLine.sources.
                new TFEditableSource(srcs[i].Attributes["id"].Value,
                    srcs[i].Attributes["name"].Value,
                    srcs[i].Attributes["url"].Value,
                    srcs[i].Attributes["para"].Value,
                    srcs[i].Attributes["sys"] != null? (srcs[i].Attributes["sys"].Value.ToLower() == "true"? true:false): false,
                    curCourseLine);
            }

            InitializeCourseLineUI(curCourseLine);
        }

        /// <summary>
        /// Runs after every create or load. RemoveAllListeners before each AddListener keeps one
        /// handler per control, even though the same controls are reused for every course line.
        /// </summary>
        private void InitializeCourseLineUI(TFEditableCourseLine _courseline)
        {
            curCourseLine = _courseline;
            // The import button is found by its hierarchy path; if that object is renamed, Find
            // returns null and GetComponent throws.
            var importBtn = transform.Find("CourseEditWin/Title/ImportBtn").GetComponent<Button>();
            importBtn.onClick.RemoveAllListeners();
            importBtn.onClick.AddListener(() =>
            {

                Debug.Log("从指定文件夹读取自动生成课程线文件");
                FileBrowser.ShowLoadDialog(
                (_url) =>
                {
                    TipsWinManager.Instance.ShowDyEllipsisTipsNeedCancel("正在自动生成课程线，请等待");
                    // The coroutine dismisses this tip with CancelDyEllipsisTips when it finishes.
                    StartCoroutine(WriteFolderSrcToCourseLineContent(_url));
                },
                null,
                true,
                null,
                "Load",
                "Select")
            ;
            });

            // The text is set while the old title listener is still attached; that listener writes
            // into curCourseLine, which is already the new line, so the name is unchanged.
            titleIF.text = curCourseLine.name;
            titleIF.onValueChanged.RemoveAllListeners();
            titleIF.onValueChanged.AddListener((str) =>
            {
                curCourseLine.name = str;
                haveChanged = true;
            });

            introIF.text = curCourseLine.intro;
            introIF.onValueChanged.RemoveAllListeners();
            introIF.onValueChanged.AddListener((_str) =>
            {
                curCourseLine.intro = _str;
                haveChanged = true;
            });

            for (int i = 0, length = _courseline.sources.Count; i < length; i++)
            {
                AddSrcItemToCourseLine(_courseline.sources[i], sourcesPaContent);
            }
            // Building the rows marks a change; a course line just created or opened has none.
            haveChanged = false;
        }

        /// <summary>
        /// The source is named after the file without its extension, with an empty id and para and
        /// sys false; Refresh re-lays out the list so it accounts for the new row.
        /// </summary>
        private void AddSrcToCourseLine(string path,TFEditableCourseLine parentCourseLine ,RectTransform srcParentRT)
        {
            TFEditableSource src = new TFEditableSource("", Path.GetFileNameWithoutExtension(path)
                , CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, new FileInfo(path)), "", false
                , parentCourseLine);

            AddSrcItemToCourseLine(src, srcParentRT);
            myCourseUpdateLayout.Refresh();
        }

        /// <summary>
        /// Each row's listeners capture that row's own _src and transform, so edits go straight
        /// into that source object; nothing reaches the XML until a save.
        /// </summary>
        private void AddSrcItemToCourseLine(TFEditableSource _src, RectTransform _srcPaContent)
        {
            RectTransform child = Instantiate(srcItemPrefab, _srcPaContent);

            child.Find("Title/id").GetComponent<Text>().text = _src.id;
            var inputField = child.Find("Title/name").GetComponent<InputField>();
            inputField.text = _src.name;
            inputField.onValueChanged.AddListener((str) =>
            {
                _src.name = str;
                haveChanged = true;
            });
            child.Find("Title/url").GetComponent<Text>().text = _src.url;

            child.Find("Title/urlReset").GetComponent<Button>().onClick.AddListener(() =>
            {
                FileBrowser.SetFilters(true, "");
                // The picker opens at the path formed by joining the resource root and the
                // source's stored url with a slash.
                FileBrowser.ShowLoadDialog(
                (str) =>
                {
                    SetSrcUrl(str, _src, child);
                },
                null,
                false,
                srcRootFolderPath + "/" + _src.url,
                "Load",
                "Select")
            ;
            });

            InputField paraIF = child.Find("Title/para").GetComponent<InputField>();
            paraIF.text = _src.para;
            paraIF.onValueChanged.AddListener((str) =>
            {
                _src.para = str;
                haveChanged = true;
            });


            var CloseBtn = child.Find("Title/CloseBtn").GetComponent<Button>();
            // CanDelete decides for each source whether its row can be removed; when it returns
            // false, the close button stays disabled and gets no listener.
            if (CourseEditingUtility.CanDelete(_src))
            {
                CloseBtn.interactable = true;

                CloseBtn.onClick.AddListener(() =>
                {
                    RemoveSrcFromCourseLine(_src, child);
                });
            }
            else
            {
                CloseBtn.interactable = false;
            }
            
            // Sibling order and list order move together, so the screen matches what a save
            // writes. With rows A, B, C, pressing Up on B puts it at sibling index 0, and
            // MoveUpSource turns the list into B, A, C; the buttons are then re-enabled by
            // position.
            child.Find("Title/UpBtn").GetComponent<Button>().onClick.AddListener(() =>
            {
                child.SetSiblingIndex(child.GetSiblingIndex() - 1);
                MoveUpSource(_src);
                UpdateUpDownBtnsListInterable(_srcPaContent, 0);


            });

            child.Find("Title/DownBtn").GetComponent<Button>().onClick.AddListener(() =>
            {
                child.SetSiblingIndex(child.GetSiblingIndex() + 1);
                MoveDownSource(_src);
                UpdateUpDownBtnsListInterable(_srcPaContent, 0);
            });

            // Rebuilding the buttons also sets haveChanged; a load clears it once its rows are
            // built.
            UpdateUpDownBtnsListInterable(_srcPaContent);
        }

        /// <summary>
        /// Recomputes the stored URL against the current resource root, so the same file can yield
        /// a different URL if the root has changed since the row was made.
        /// </summary>
        private void SetSrcUrl(string _path, TFEditableSource _src, RectTransform srcRectTran)
        {
            _src.url = CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, new FileInfo(_path));
            srcRectTran.Find("Title/url").GetComponent<Text>().text = _src.url;
            haveChanged = true;
        }

        private void RemoveSrcFromCourseLine(TFEditableSource _src , RectTransform _srcRT)
        {
            Destroy(_srcRT.gameObject);

            // Removes from parentCourseLine.sources, the list that UpdateCourseLinesXDoc writes
            // out.
            _src.parentCourseLine.sources.Remove(_src);
            haveChanged = true;

            myCourseUpdateLayout.Refresh();
        }

        /// <summary>
        /// An empty path saves to curCourseLineFullPath, or asks for a path when that field is the
        /// empty string; any other path is written to directly without changing
        /// curCourseLineFullPath. Every branch needs an open document, runs UpdateCourseLinesXDoc
        /// before SaveXML, and passes _actionAfterSaving through to SaveXML.
        /// </summary>
        public void SaveCourseLine(string path = "", Action _actionAfterSaving = null)
        {
            Debug.Log("curCourseLine : " + (curCourseLine != null ? curCourseLine.name : ""));

            if (path == "")
            {
                if (curCourseLineXDoc == null)
                {
                    Debug.Log("没有正在编辑的课程");
                    return;
                }

                if (curCourseLineFullPath != "")
                {
                    UpdateCourseLinesXDoc();

                    CourseEditingUtility.SaveXML(curCourseLineXDoc, curCourseLineFullPath, _actionAfterSaving);
                }
                else
                {
                    FileBrowser.ShowSaveDialog(
                    (_url) =>
                    {
                        UpdateCourseLinesXDoc();

                        CourseEditingUtility.SaveXML(curCourseLineXDoc, _url, _actionAfterSaving);
                    },
                    null,
                    false,
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop),
                    "Save",
                    "Save");
                }

            }
            else
            {
                if (curCourseLineXDoc == null)
                {
                    Debug.Log("没有正在编辑的课程");
                    return;
                }

                UpdateCourseLinesXDoc();

                CourseEditingUtility.SaveXML(curCourseLineXDoc, path, _actionAfterSaving);
            }

        }

        /// <summary>
        /// XmlElement.RemoveAll drops every attribute as well as every child, so only name and
        /// intro are written back. The src elements are rebuilt from curCourseLine.sources in list
        /// order.
        /// </summary>
        private void UpdateCourseLinesXDoc()
        {
            haveChanged = false;
            root.RemoveAll();
            for (int i = 0, length = curCourseLine.sources.Count; i < length; i++)
            {
                root.AppendChild(curCourseLine.sources[i].GetXmlNode());
            }

            (root as XmlElement).SetAttribute("name", curCourseLine.name);
            (root as XmlElement).SetAttribute("intro", curCourseLine.intro);
        }

        /// <summary>
        /// Saves first so the file on disk matches the editor, then builds the package path for the
        /// chosen platform. In library mode the folder checked is srcRootFolderPath; otherwise it
        /// is the Srcs folder beside the file. An existing package is deleted only after the user
        /// confirms.
        /// </summary>
        private void ExportCourseLinePackage(string _courseLinePath)
        {
            SaveCourseLine(curCourseLineFullPath);

            string packagePath = CourseEditingUtility.GetPackageName(_courseLinePath, platformSwitcher.curPlatformType);

            if (usingSrcLib)  //使用了资源库
            {
                if (File.Exists(_courseLinePath))
                {
                    if (Directory.Exists(srcRootFolderPath))
                    {

                        if (File.Exists(packagePath))
                        {
                            MsgWinManager.Instance.ShowMsg("该路径下已存在同名包，是否覆盖？", "确定", () =>
                            {
                                File.Delete(packagePath);
                                // Library exports run on a worker thread so the UI keeps
                                // responding; the thread gets a copy of the XmlDocument taken
                                // here, so saves, edits and quitting during the export don't
                                // reach it.
                                XmlDocument exportXDoc = (XmlDocument)curCourseLineXDoc.Clone();
                                Thread t = new Thread(() =>
                                {
                                    CourseEditingUtility.ExportCourseLineFromLib(_courseLinePath, srcRootFolderPath, exportXDoc, platformSwitcher.curPlatformType, platformSwitcher.prefix);
                                });

                                t.Start();

                            });
                        }
                        else
                        {
                            XmlDocument exportXDoc = (XmlDocument)curCourseLineXDoc.Clone();
                            Thread t = new Thread(() =>
                            {
                                CourseEditingUtility.ExportCourseLineFromLib(_courseLinePath, srcRootFolderPath, exportXDoc, platformSwitcher.curPlatformType, platformSwitcher.prefix);
                            });

                            t.Start();
                        }

                    }
                    else
                    {
                        MsgWinManager.Instance.ShowMsg("课程线资源文件夹不存在");
                    }
                }
                else
                {
                    MsgWinManager.Instance.ShowMsg("课程线文件不存在");
                }
            }
            else  //使用子文件夹
            {
                // Derived the same way as in CreateCourseLineSrcFolder, so "D:/x/Math.courseline"
                // checks "D:/x/MathSrcs".
                string src_Path = _courseLinePath.Replace(".courseline", "Srcs");

                if (File.Exists(_courseLinePath))
                {
                    if (Directory.Exists(src_Path))
                    {

                        if (File.Exists(packagePath))
                        {
                            MsgWinManager.Instance.ShowMsg("该路径下已存在同名包，是否覆盖？", "确定", () =>
                            {
                                File.Delete(packagePath);
                                // This branch exports on the calling thread and passes the live
                                // document rather than a copy.
                                CourseEditingUtility.ExportCourseLine(_courseLinePath, curCourseLineXDoc, platformSwitcher.curPlatformType, platformSwitcher.prefix);
                            });
                        }
                        else
                        {
                            CourseEditingUtility.ExportCourseLine(_courseLinePath, curCourseLineXDoc, platformSwitcher.curPlatformType, platformSwitcher.prefix);
                        }
                    }
                    else
                    {
                        MsgWinManager.Instance.ShowMsg("课程线资源文件夹不存在");
                    }
                }
                else
                {
                    MsgWinManager.Instance.ShowMsg("课程线文件或课程资源文件夹不存在");
                }
            }
        }

        /// <summary>
        /// Clears only the document reference and the UI; curCourseLine and curCourseLineFullPath
        /// keep their old values until the next create or load sets them.
        /// </summary>
        private void CloseCourseLine()
        {
            curCourseLineXDoc = null;
            //清除当前课程线资源
            // Destroy takes effect at the end of the frame; each row also leaves the list at once, so
            // that a file opened in this same frame counts only its own rows.
            for (int i = 0, length = sourcesPaContent.childCount; i < length; i++)
            {
                // Always index 0: SetParent(null) on the next line shifts the following row into
                // that slot, and the count was read once before the loop.
                Destroy(sourcesPaContent.GetChild(0).gameObject);
                sourcesPaContent.GetChild(0).SetParent(null);
            }
            //清除当前课程线标题与简介
            transform.Find("CourseEditWin/Title/name").GetComponent<InputField>().text = "";
            InputField introInput = transform.Find("CourseEditWin/Title/intro").GetComponent<InputField>();
            introInput.text = "";
            // The intro's listeners are dropped here; InitializeCourseLineUI attaches fresh ones
            // for the next course line.
            introInput.onValueChanged.RemoveAllListeners();
        }

        void Update()
        {

        }

        /// <summary>
        /// Showing the window enables save and CloseWindow disables it, so the save button can be
        /// clicked only while the window is shown.
        /// </summary>
        internal void OpenWindow()
        {
            myShowOrHideBehavior.Show();

            newCourseLineBtn.interactable = true;
            openCourseLineBtn.interactable = true;
            saveCourseLineBtn.interactable = true;
        }

        internal void CloseWindow()
        {
            myShowOrHideBehavior.Hide();

            newCourseLineBtn.interactable = true;
            openCourseLineBtn.interactable = true;
            saveCourseLineBtn.interactable = false;
        }

        /// <summary>
        /// Needs an open document because imported sources are added to curCourseLine; the dialog
        /// picks a folder rather than a file.
        /// </summary>
        public void OpenDialogForImportingCourseLineFromFolder()
        {

            if (curCourseLineXDoc == null)
            {
                Debug.Log("当前没有已经打开的课程线文档");
                return;
            }

            FileBrowser.ShowLoadDialog(
                (_url) =>
                {
                    StartCoroutine(WriteFolderSrcToCourseLineContent(_url));

                    TipsWinManager.Instance.ShowTips("正在自动生成课程线，请等待……", 0);
                },
                null,
                true,
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop),
                "选择要打开的课程线文件",
                "打开")
            ;
        }

        /// <summary>
        /// Waits one frame first so the tip can appear before the synchronous scan. Only the
        /// folder's top level is read: files that IsSrc accepts become general sources, then
        /// accepted subfolders become bundle sources. All are marked sys true and appended after
        /// the existing rows; nothing is saved.
        /// </summary>
        IEnumerator WriteFolderSrcToCourseLineContent(string _fullUrl)
        {
            yield return 0;

            DirectoryInfo dir = new DirectoryInfo(_fullUrl);
            FileInfo[] fs = dir.GetFiles();

            for (int i = 0, count = fs.Length; i < count; i++)
            {
                if (CourseEditingUtility.IsSrc(fs[i].FullName))
                {
                    TFEditableSource src = new TFEditableSource("", Path.GetFileNameWithoutExtension(fs[i].Name),
                        CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, fs[i]), "",true, curCourseLine);
                    AddSrcItemToCourseLine(src, sourcesPaContent);
                }
            }

            DirectoryInfo[] ds = dir.GetDirectories();
            for (int i = 0, count = ds.Length; i < count; i++)
            {
                if (CourseEditingUtility.IsSrc(ds[i].FullName))
                {
                    TFEditableSource src = new TFEditableSource("", ds[i].Name,
                        CourseEditingUtility.GetBundleSrcUrlByDirector(srcRootFolderPath, ds[i]), "",true, curCourseLine);
                    AddSrcItemToCourseLine(src, sourcesPaContent);
                }
            }

            myCourseUpdateLayout.Refresh();

            TipsWinManager.Instance.CancelDyEllipsisTips();
        }

        /// <summary>
        /// Finds the source by reference and swaps it with the entry before it, since Reverse over
        /// a two-element range is a swap. Example: in A, B, C, moving C (index 2) gives A, C, B. At
        /// index 0 the list is unchanged and a message is logged.
        /// </summary>
        private void MoveUpSource(TFEditableSource willMoveSource)
        {
            for (int i = 0, cnt = willMoveSource.parentCourseLine.sources.Count; i < cnt; i++)
            {
                if (willMoveSource.parentCourseLine.sources[i] == willMoveSource)
                {
                    if (i > 0)
                    {
                        willMoveSource.parentCourseLine.sources.Reverse(i - 1, 2);
                        break;
                    }

                    Debug.Log("不能在向上移动了");
                }
            }

        }

        /// <summary>
        /// Mirror of MoveUpSource: Reverse(i, 2) swaps the source with the entry after it, so
        /// moving A in A, B, C gives B, A, C. The last entry stays where it is.
        /// </summary>
        private void MoveDownSource(TFEditableSource willMoveSource)
        {
            for (int i = 0, cnt = willMoveSource.parentCourseLine.sources.Count; i < cnt; i++)
            {
                if (willMoveSource.parentCourseLine.sources[i] == willMoveSource)
                {
                    if (i < cnt - 1)
                    {
                        willMoveSource.parentCourseLine.sources.Reverse(i, 2);
                        break;
                    }

                    Debug.Log("不能在向上移动了");
                }
            }

        }

        /// <summary>
        /// Enables Up for rows whose index is above excludeCntAtStart, and Down for rows whose
        /// index is below length - 1 - excludeCntAtLast. With four rows and the default zeros, row
        /// 0 loses Up and row 3 loses Down; an excludeCntAtStart of 1 would also lock Up on row 1.
        /// Rows without Title/UpBtn are skipped but still count toward the index.
        /// </summary>
        private void UpdateUpDownBtnsListInterable(Transform _parentTran,int excludeCntAtStart = 0 , int excludeCntAtLast = 0)
        {
            for (int i = 0, length = _parentTran.childCount; i < length; i++)
            {
                if(_parentTran.GetChild(i).Find("Title/UpBtn")!=null)
				{
                    _parentTran.GetChild(i).Find("Title/UpBtn").GetComponent<Button>().interactable = i > excludeCntAtStart;
                    _parentTran.GetChild(i).Find("Title/DownBtn").GetComponent<Button>().interactable = i < length - 1 - excludeCntAtLast;
                }             
            }

            haveChanged = true;
        }

        public void UpdateSettingWindow()
        {
            srcRootPathtext.text = srcRootFolderPath;
        }

        /// <summary>
        /// Every branch calls ResetPara and then hides the parent GameObject; on Save,
        /// SaveCourseLine runs before the reset.
        /// </summary>
        public void QuitEdittingCourseLine()
        {
            if (haveChanged)
            {
                MsgWinManager.Instance.ShowMsg("是否保存当前课程线并退出", "保存", "不保存",
                    () =>
                    {
                        SaveCourseLine();

                        ResetPara();

                        transform.parent.gameObject.SetActive(false);
                    },
                    () =>
                    {
                        ResetPara();

                        transform.parent.gameObject.SetActive(false);
                    }
                    );
            }
            else
            {
                MsgWinManager.Instance.ShowMsg("是否退出当前课程线的编辑", "确定",
                    () =>
                    {
                        ResetPara();

                        transform.parent.gameObject.SetActive(false);
                    });
            }
        }

        /// <summary>
        /// SetTextWithoutNotify clears the fields without running their listeners. Indexing by i
        /// works because Destroy is deferred, so childCount does not change during the loop and the
        /// rows leave the hierarchy at the end of the frame.
        /// </summary>
        private void ResetPara()
        {
            curCourseLine = null;
            root = null;
            curCourseLineXDoc = null;

            haveChanged = false;

            titleIF.SetTextWithoutNotify("");
            introIF.SetTextWithoutNotify("");

            for (int i = 0; i < sourcesPaContent.childCount; i++)
            {
                Destroy(sourcesPaContent.GetChild(i).gameObject);
            }
        }

    }





}
