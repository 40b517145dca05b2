/*
 * Edits one lesson file with a ".subject" extension, stored as XML. The root "subject" element
 * carries name and intro attributes and one "src" child per source. Creating or opening a lesson
 * first runs CloseSubject, then CreateSubject or LoadSubjectContent, which build a
 * TFEditableSubject and pass it to InitializeSubjectUI; that method spawns one row per source.
 * Rows and input fields edit the model in place and set haveChanged, and UpdateSubjectsXDoc
 * rebuilds the XML from the model just before each save. Source URLs are computed against
 * srcRootFolderPath, which is either a library folder or the lesson's sibling "Srcs" folder, and
 * export packs the lesson in the matching layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using GeneralBehaviour;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ModuleCourse
{
    /// <summary>
    /// Holds one open lesson at a time: curSubjectFullPath, curSubjectXDoc, root and curSubject
    /// describe the same lesson, are set together on create or load, and are cleared together by
    /// ResetPara.
    /// </summary>
    public class SubjectEdittingWindow : MonoBehaviour
    {
        internal static PlatformType curPlatformType;

        /// <summary>
        /// Set by each edit handler and by UpdateUpDownBtnsListInterable, and cleared once
        /// InitializeSubjectUI has built the rows, by UpdateSubjectsXDoc during save, and by
        /// ResetPara. NewSubject and QuitEdittingSubject read it to decide whether to offer saving
        /// first.
        /// </summary>
        bool haveChanged;

        /// <summary>
        /// Static, so the library choice and its folder survive reopening the window. When
        /// usingSrcLib is false, CreateSubject and LoadSubjectContent overwrite srcRootFolderPath
        /// with the lesson's sibling folder, e.g. "/lessons/math.subject" gives
        /// "/lessons/mathSrcs".
        /// </summary>
        static bool usingSrcLib;
        static string srcRootFolderPath;

        /// <summary>
        /// The save button and export both use this path.
        /// </summary>
        string curSubjectFullPath;
        TFEditableSubject curSubject;

        /// <summary>
        /// Null when no lesson is open; SaveSubject and OpenDialogForImportingSubjectFromFolder
        /// check it and return early.
        /// </summary>
        XmlDocument curSubjectXDoc;
        /// <summary>
        /// The subject element inside curSubjectXDoc; UpdateSubjectsXDoc empties and refills it on
        /// each save.
        /// </summary>
        XmlNode root;

        /// <summary>
        /// Parent of the source rows; the up/down handlers keep the sibling order of its children
        /// in step with the order of curSubject.sources.
        /// </summary>
        public RectTransform sourcesPaContent;
        public RectTransform srcItemPrefab;
        public UpdateLayout myCourseUpdateLayout;

        public ShowOrHideBehavior myShowOrHideBehavior;


        [Space(16)]
        public Button backBtn;

        public Button newSubjectBtn;
        public Button openSubjectBtn;
        public Button saveSubjectBtn;

        public Button exportSubjectBtn;

        public Button setSrcRootPathBtn;
        public Text srcRootPathtext;
        public Toggle usingSrcLibToggle;

        public InputField titleIF;
        public InputField introIF;
        public Button addSrcBtn;
        public Button importFromFolderBtn;

        public PlatformSwitcher platformSwitcher;

        /// <summary>
        /// Uses the ShowOrHideBehavior already on this object, or adds an alpha-based one if there
        /// is none, so OpenWindow and CloseWindow have a behaviour to call.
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
            // 返回
            backBtn.onClick.AddListener(() =>
            {
                // Back goes through QuitEdittingSubject, so unsaved edits prompt for saving before
                // the parent object is hidden.
                QuitEdittingSubject();
            });

            newSubjectBtn.onClick.AddListener(NewSubject);
            openSubjectBtn.onClick.AddListener(OpenSubject);
            // Saves to the current lesson path; SaveSubject returns early when no lesson is open.
            saveSubjectBtn.onClick.AddListener(() =>
            {
                SaveSubject(curSubjectFullPath);
            });


            exportSubjectBtn.onClick.AddListener(() =>
            {
                // Export first shows the platform picker. The package is built only in the
                // callback, after a platform is chosen, and only if the lesson file exists on
                // disk.
                platformSwitcher.gameObject.SetActive(true);
                platformSwitcher.SelectPlatform(() =>
                {
                    if (File.Exists(curSubjectFullPath))
                    {
                        ExportSubjectPackage(curSubjectFullPath);
                    }
                    else
                    {
                        Debug.Log("没有需要导出的课程");
                    }
                });
            });

            setSrcRootPathBtn.onClick.AddListener(() =>
            {
                // Folder mode (the true flag) lets the user pick the library root;
                // UpdateSettingWindow then refreshes its label.
                FileBrowser.ShowLoadDialog(str =>
                {
                    srcRootFolderPath = str;
                    UpdateSettingWindow();
                }, null, true, Environment.GetFolderPath(Environment.SpecialFolder.Personal), "选择库文件目录文件夹", "确定");
            });

            usingSrcLibToggle.onValueChanged.AddListener(b =>
            {
                // Toggling only enables or disables the root-path button and leaves the stored
                // path as it is; while the toggle is off, each lesson load replaces the path with
                // the lesson's own Srcs folder.
                usingSrcLib = b;
                setSrcRootPathBtn.interactable = usingSrcLib;
                srcRootPathtext.text = srcRootFolderPath;
            });
            // SetIsOnWithoutNotify restores the static choice without firing the listener, so the
            // next two lines apply the same UI state by hand.
            usingSrcLibToggle.SetIsOnWithoutNotify(usingSrcLib);
            setSrcRootPathBtn.interactable = usingSrcLib;
            srcRootPathtext.text = srcRootFolderPath;

            addSrcBtn.onClick.AddListener(() =>
            {
                // Filters are reset to show all files before a source is picked; the lesson
                // dialogs set them back to ".subject".
                FileBrowser.SetFilters(true, "");
                FileBrowser.ShowLoadDialog((str) =>
                {
                    // The picked file is added to curSubject, and its row goes under
                    // sourcesPaContent.
                    AddSrcToSubject(str, curSubject, sourcesPaContent);
                }, null, false, srcRootFolderPath, "选择要添加的文件", "确定");
            });

            importFromFolderBtn.onClick.AddListener(OpenDialogForImportingSubjectFromFolder);

            // The window starts hidden, with save disabled until OpenWindow runs.
            CloseWindow();
        }

        public void NewSubject()
        {
            // With unsaved edits the user is asked first; "save" writes to the current path before
            // the new-file dialog opens.
            if (haveChanged)
            {
                MsgWinManager.Instance.ShowMsg("是否保存当前主题文件", "保存", "不保存", () =>
                {
                    SaveSubject();
                    NewSubjectFile();
                }, NewSubjectFile);
            }
            else
            {
                NewSubjectFile();
            }
        }

        private void NewSubjectFile()
        {
            // CloseSubject runs before the save dialog, so the old rows are gone even if the user
            // cancels. CreateSubject is the dialog's success callback.
            OpenWindow();

            CloseSubject();
            FileBrowser.SetFilters(false, ".subject");
            FileBrowser.SetDefaultFilter(".subject");
            FileBrowser.ShowSaveDialog(CreateSubject, null, false, Environment.GetFolderPath(Environment.SpecialFolder.Personal), "新建一节主题课", "新建");
        }

        /// <summary>
        /// Builds a new document from an XML declaration and a subject root whose name comes from
        /// the file name and whose intro is empty. It writes the document to disk at once and then
        /// shows it. The model starts with a fixed default title, and the first save writes that
        /// title over the root's name attribute.
        /// </summary>
        void CreateSubject(string _path)
        {
            CreateSubjectSrcFolder(_path);

            if (!usingSrcLib)
                srcRootFolderPath = _path.Replace(".subject", "Srcs");

            Debug.Log("_path:" + _path);

            curSubjectFullPath = _path;

            curSubjectXDoc = new XmlDocument();
            XmlDeclaration declare = curSubjectXDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            // The document is still empty, so DocumentElement is null and the declaration becomes
            // the first node.
            curSubjectXDoc.InsertBefore(declare, curSubjectXDoc.DocumentElement);
            root = curSubjectXDoc.CreateElement("subject");
            (root as XmlElement).SetAttribute("name", Path.GetFileNameWithoutExtension(_path));
            (root as XmlElement).SetAttribute("intro", "");
            curSubjectXDoc.AppendChild(root);

            curSubject = new TFEditableSubject("", "未命名主题课", "", null, curSubjectXDoc);

            // Saving immediately means the file exists, which the export button checks with
            // File.Exists.
            CourseEditingUtility.SaveXML(curSubjectXDoc, curSubjectFullPath);
            InitializeSubjectUI(curSubject);
        }

        /// <summary>
        /// The sibling "Srcs" folder is created even when a source library is in use. Replace swaps
        /// every ".subject" in the path, not only the extension.
        /// </summary>
        void CreateSubjectSrcFolder(string _path)
        {

            DirectoryInfo srcFolder = new DirectoryInfo(_path.Replace(".subject", "Srcs"));
            if (!srcFolder.Exists)
            {
                srcFolder.Create();
            }
        }

        /// <summary>
        /// Opens a known path directly, without a file dialog.
        /// </summary>
        internal void OpenSubject(string _fullUrl)
        {
            OpenWindow();

            CloseSubject();
            LoadSubjectContent(_fullUrl);
        }

        public void OpenSubject()
        {
            OpenWindow();

            CloseSubject();
            FileBrowser.SetFilters(false, ".subject");
            // Only ".subject" files are listed; LoadSubjectContent is the success callback.
            FileBrowser.ShowLoadDialog(LoadSubjectContent, null, false, Environment.GetFolderPath(Environment.SpecialFolder.Personal), "选择要打开的课程文件", "打开");
        }

        void LoadSubjectContent(string _path)
        {
            if (!usingSrcLib)
                srcRootFolderPath = _path.Replace(".subject", "Srcs");

            curSubjectFullPath = _path;
            // A missing or unreadable file throws here, after CloseSubject has already cleared the
            // previous lesson.
            string content = File.ReadAllText(curSubjectFullPath);
            ParseSubjectContent(content);
        }

        void ParseSubjectContent(string content)
        {
            curSubjectXDoc = new XmlDocument();
            curSubjectXDoc.LoadXml(content);
            // The name and intro attributes on this root are required, because each is read
            // through .Value without a null check.
            root = curSubjectXDoc.SelectSingleNode("subject");

            //加载主题数据
            curSubject = new TFEditableSubject("", root.Attributes["name"].Value, root.Attributes["intro"].Value, null, curSubjectXDoc);
            XmlNodeList srcList = root.SelectNodes("src");
            for (int i = 0, iMax = srcList.Count; i < iMax; i++)
            {
                // The id, name, url and para attributes are required. "sys" is optional and counts
                // as true only when it reads "true" in any letter case, e.g. "True" gives true and
                // "1" gives false. The new source is passed curSubject and not kept in a local.
                new TFEditableSource(srcList[i].Attributes["id"].Value, srcList[i].Attributes["name"].Value, srcList[i].Attributes["url"].Value, srcList[i].Attributes["para"].Value,
                    srcList[i].Attributes["sys"] != null ? srcList[i].Attributes["sys"].Value.ToLower() == "true" : false, curSubject);
            }

            InitializeSubjectUI(curSubject);

        }

        /// <summary>
        /// Binds the title and intro fields and the import button to _subject, then builds one row
        /// per source. Old listeners are removed first, so reopening lessons doesn't stack
        /// handlers.
        /// </summary>
        void InitializeSubjectUI(TFEditableSubject _subject)
        {
            curSubject = _subject;

            //导入课程内容
            Button importBtn = transform.Find("CourseEditWin/Title/ImportBtn").GetComponent<Button>();
            importBtn.onClick.RemoveAllListeners();
            importBtn.onClick.AddListener(() =>
            {
                Debug.Log("从指定文件夹读取自动生成课程文件");
                // Scans a chosen folder into rows in a coroutine. The waiting tip shown here is
                // cancelled at the end of WriteFolderSrcToSubjectContent.
                FileBrowser.ShowLoadDialog((_url) =>
                {
                    TipsWinManager.Instance.ShowDyEllipsisTipsNeedCancel("正在自动生成课程，请等待");
                    StartCoroutine(WriteFolderSrcToSubjectContent(_url));
                }, null, true, null, "Load", "Select");
            });

            //序列化界面上的内容
            titleIF.text = curSubject.name;
            titleIF.onValueChanged.RemoveAllListeners();
            titleIF.onValueChanged.AddListener((str) =>
            {
                curSubject.name = str;
                haveChanged = true;
            });

            //序列化界面上的介绍
            introIF.text = curSubject.intro;
            introIF.onValueChanged.RemoveAllListeners();
            introIF.onValueChanged.AddListener((_str) =>
            {
                curSubject.intro = _str;
                haveChanged = true;
            });

            //序列化src
            for (int i = 0, iMax = _subject.sources.Count; i < iMax; i++)
            {
                AddSrcItemToSubject(_subject.sources[i], sourcesPaContent);
            }
            // Building the rows marks a change; a lesson just created or opened has none.
            haveChanged = false;
        }


        /// <summary>
        /// Creates a source from a picked file: name is the file name without extension, url comes
        /// from GetGeneralSrcUrlByFile against srcRootFolderPath, para is empty and sys is false.
        /// </summary>
        void AddSrcToSubject(string path, TFEditableSubject parentSub, RectTransform srcParentRT)
        {
            TFEditableSource src = new TFEditableSource("", Path.GetFileNameWithoutExtension(path), (CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, new FileInfo(path))), "", false, parentSub);
            AddSrcItemToSubject(src, srcParentRT);
            // Refreshes after the row exists, so the layout includes it.
            myCourseUpdateLayout.Refresh(true);
        }

        /// <summary>
        /// Instantiates one row under _srcPaContent and wires its controls to _src. The handlers
        /// capture _src and srcRT, so each row edits only its own source. Name and para edits go
        /// straight into the model and reach the XML only on save.
        /// </summary>
        void AddSrcItemToSubject(TFEditableSource _src, RectTransform _srcPaContent)
        {
            //实例化对应模板
            RectTransform srcRT = Instantiate(srcItemPrefab, _srcPaContent);

            //序列化界面的数据
            Text idText = srcRT.Find("Title/id").GetComponent<Text>();
            idText.text = _src.id;
            InputField nameIF = srcRT.Find("Title/name").GetComponent<InputField>();
            nameIF.text = _src.name;
            nameIF.onValueChanged.AddListener((str) =>
            {
                _src.name = str;
                haveChanged = true;
            });
            Text urlText = srcRT.Find("Title/url").GetComponent<Text>();
            urlText.text = _src.url;


            srcRT.Find("Title/urlReset").GetComponent<Button>().onClick.AddListener(() =>
            {
                FileBrowser.SetFilters(true, "");
                FileBrowser.ShowLoadDialog((str) =>
                {
                    SetSrcUrl(str, _src, srcRT);
                }, null, false, srcRootFolderPath + "/" + _src.url, "Load", "Select");
            });

            InputField paraIf = srcRT.Find("Title/para").GetComponent<InputField>();
            paraIf.text = _src.para;
            paraIf.onValueChanged.AddListener((str) =>
            {
                _src.para = str;
                haveChanged = true;
            });

            Button closeBtn = srcRT.Find("Title/CloseBtn").GetComponent<Button>();
            // Whether the row can be deleted is decided once, when the row is built.
            if (CourseEditingUtility.CanDelete(_src))
            {
                closeBtn.interactable = true;
                closeBtn.onClick.AddListener(() =>
                        {
                            RemoveSrcFromSubject(_src, srcRT);
                        });
            }
            else
            {
                closeBtn.interactable = false;
            }

            //上移按钮和下移按钮
            srcRT.Find("Title/UpBtn").GetComponent<Button>().onClick.AddListener(() =>
            {
                // The row moves one sibling up, then its list entry is swapped, then every button
                // is re-enabled by position. The first row's Up button is disabled, so index 0 is
                // never moved further up from here.
                srcRT.SetSiblingIndex(srcRT.GetSiblingIndex() - 1);
                MoveUpSource(_src);
                UpdateUpDownBtnsListInterable(_srcPaContent);

            });
            srcRT.Find("Title/DownBtn").GetComponent<Button>().onClick.AddListener(() =>
            {
                // Mirror of the Up handler; the last row's Down button is disabled by
                // UpdateUpDownBtnsListInterable.
                srcRT.SetSiblingIndex(srcRT.GetSiblingIndex() + 1);
                MoveDownSource(_src);
                UpdateUpDownBtnsListInterable(_srcPaContent);
            });

            // Runs for each new row, so the previous last row's Down button becomes active again.
            UpdateUpDownBtnsListInterable(_srcPaContent);
        }

        /// <summary>
        /// Recomputes the url against the current root, updates the row label and marks the lesson
        /// changed.
        /// </summary>
        void SetSrcUrl(string _path, TFEditableSource _src, RectTransform srcRectTran)
        {
            _src.url = CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, new FileInfo(_path));
            srcRectTran.Find("Title/url").GetComponent<Text>().text = _src.url;
            haveChanged = true;
        }

        void RemoveSrcFromSubject(TFEditableSource _src, RectTransform _srcRT)
        {
            // Destroy is deferred to the end of the frame, but the source leaves its subject's
            // list immediately, so a save in the same frame already omits it.
            Destroy(_srcRT.gameObject);
            _src.parentSubject.sources.Remove(_src);
            haveChanged = true;

            myCourseUpdateLayout.Refresh(true);
        }

        /// <summary>
        /// An empty path means the current file, and a save dialog appears only when the current
        /// path is empty. A non-empty path is written without changing curSubjectFullPath. Each
        /// branch calls UpdateSubjectsXDoc first, so the file reflects the model, and
        /// _actionAfterSaving is passed to SaveXML.
        /// </summary>
        public void SaveSubject(string path = "", Action _actionAfterSaving = null)
        {
            Debug.Log("curSubject : " + (curSubject != null ? curSubject.name : ""));

            if (path == "")
            {
                if (curSubjectXDoc == null)
                {
                    Debug.Log("没有正在编辑的课程");
                    return;
                }

                if (curSubjectFullPath != "")
                {
                    UpdateSubjectsXDoc();
                    CourseEditingUtility.SaveXML(curSubjectXDoc, curSubjectFullPath, _actionAfterSaving);
                }
                else
                {
                    FileBrowser.ShowSaveDialog((_url) =>
                    {
                        UpdateSubjectsXDoc();
                        CourseEditingUtility.SaveXML(curSubjectXDoc, _url, _actionAfterSaving);
                    }, null, false, Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Save", "Save");
                }
            }
            else
            {
                if (curSubjectXDoc == null)
                {
                    Debug.Log("没有正在编辑的课程");
                    return;
                }

                UpdateSubjectsXDoc();
                CourseEditingUtility.SaveXML(curSubjectXDoc, path, _actionAfterSaving);
            }
        }

        /// <summary>
        /// XmlNode.RemoveAll clears attributes as well as children, so name and intro are set again
        /// after the sources are appended. The file follows the order of curSubject.sources:
        /// sources A, B, C give three src children in that order.
        /// </summary>
        void UpdateSubjectsXDoc()
        {
            haveChanged = false;
            root.RemoveAll();
            for (int i = 0, iMax = curSubject.sources.Count; i < iMax; i++)
            {
                root.AppendChild(curSubject.sources[i].GetXmlNode());
            }
            (root as XmlElement).SetAttribute("name", curSubject.name);
            (root as XmlElement).SetAttribute("intro", curSubject.intro);
        }

        void ExportSubjectPackage(string _subjectPath)
        {
            // Saves first, so the package is built from the current edits.
            SaveSubject(curSubjectFullPath);

            // The package path depends on the chosen platform, and an existing package is deleted
            // only after the user confirms overwriting it.
            string packagePath = CourseEditingUtility.GetPackageName(_subjectPath, platformSwitcher.curPlatformType);
            // In library mode the lesson file and the library folder must both exist.
            if (usingSrcLib)
            {
                if (File.Exists(_subjectPath))
                {
                    if (Directory.Exists(srcRootFolderPath))
                    {
                        if (File.Exists(packagePath))
                        {
                            MsgWinManager.Instance.ShowMsg("该路径下已存在同名包，是否覆盖？", "确定", () =>
                            {
                                File.Delete(packagePath);
                                // The library export runs on a separate thread and is given a
                                // copy of curSubjectXDoc taken here, so editing or closing the
                                // lesson while it runs doesn't touch what it packs.
                                XmlDocument exportXDoc = (XmlDocument)curSubjectXDoc.Clone();
                                // This branch starts the export thread and returns without waiting
                                // for it; unlike the local branch, it doesn't open the output
                                // folder afterwards.
                                Thread exportThread = new Thread(() =>
                                {
                                    CourseEditingUtility.ExportSubjectFromLib(_subjectPath, srcRootFolderPath, exportXDoc, platformSwitcher.curPlatformType, platformSwitcher.prefix);
                                });
                                exportThread.Start();
                            });
                        }
                        else
                        {
                            XmlDocument exportXDoc = (XmlDocument)curSubjectXDoc.Clone();
                            Thread exportThread = new Thread(() =>
                            {
                                CourseEditingUtility.ExportSubjectFromLib(_subjectPath, srcRootFolderPath, exportXDoc, platformSwitcher.curPlatformType, platformSwitcher.prefix);
                            });

                            exportThread.Start();
                        }

                    }
                    else
                    {
                        MsgWinManager.Instance.ShowMsg("课程资源文件夹不存在");
                    }
                }
                else
                {
                    MsgWinManager.Instance.ShowMsg("课程文件不存在");
                }
            }
            else
            {
                // Without a library, sources live in the lesson's sibling Srcs folder, which must
                // exist. Export runs on the calling thread, and the folder containing the package
                // is opened right after it.
                string srcFolderPath = _subjectPath.Replace(".subject", "Srcs");
                if (File.Exists(_subjectPath) && Directory.Exists(srcFolderPath))
                {
                    if (File.Exists(packagePath))
                    {
                        MsgWinManager.Instance.ShowMsg("该路径下已存在同名包，是否覆盖？", "确定", () =>
                        {
                            File.Delete(packagePath);
                            CourseEditingUtility.ExportSubject(_subjectPath, curSubjectXDoc, platformSwitcher.curPlatformType, platformSwitcher.prefix);
                            Application.OpenURL(Path.GetDirectoryName(packagePath));
                        });
                    }
                    else
                    {
                        CourseEditingUtility.ExportSubject(_subjectPath, curSubjectXDoc, platformSwitcher.curPlatformType, platformSwitcher.prefix);
                        Application.OpenURL(Path.GetDirectoryName(packagePath));
                    }
                }
                else
                {
                    MsgWinManager.Instance.ShowMsg("课程文件或课程资源文件夹不存在");
                }
            }
        }

        /// <summary>
        /// Clears the open document and the row list. The name and intro fields are found by path
        /// and set to empty, which fires any listeners still attached; intro's listeners are
        /// removed only after that.
        /// </summary>
        void CloseSubject()
        {
            curSubjectXDoc = null;
            // Destroy takes effect at the end of the frame; each row also leaves the list at once, so
            // that a file opened in this same frame counts only its own rows.
            for (int i = 0, iMax = sourcesPaContent.childCount; i < iMax; i++)
            {
                // iMax is read once, and each pass takes GetChild(0) because SetParent(null)
                // shifts the next row to index 0, e.g. three rows take three passes, each on the
                // current first child.
                Destroy(sourcesPaContent.GetChild(0).gameObject);
                sourcesPaContent.GetChild(0).SetParent(null);
            }
            transform.Find("CourseEditWin/Title/name").GetComponent<InputField>().text = "";
            InputField introInput = transform.Find("CourseEditWin/Title/intro").GetComponent<InputField>();
            introInput.text = "";
            introInput.onValueChanged.RemoveAllListeners();
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Enables save, which CloseWindow disables.
        /// </summary>
        internal void OpenWindow()
        {
            myShowOrHideBehavior.Show();
            newSubjectBtn.interactable = true;
            openSubjectBtn.interactable = true;
            saveSubjectBtn.interactable = true;
        }

        internal void CloseWindow()
        {
            myShowOrHideBehavior.Hide(true);
            newSubjectBtn.interactable = true;
            openSubjectBtn.interactable = true;
            saveSubjectBtn.interactable = false;
        }

        /// <summary>
        /// An open lesson is required. The coroutine yields a frame before scanning, so the tip
        /// shown after StartCoroutine appears before the scan.
        /// </summary>
        public void OpenDialogForImportingSubjectFromFolder()
        {
            if (curSubjectXDoc == null)
            {
                Debug.Log("当前没有已经打开的主题文档");
                return;
            }

            FileBrowser.ShowLoadDialog((_url) =>
                {
                    StartCoroutine(WriteFolderSrcToSubjectContent(_url));

                    TipsWinManager.Instance.ShowTips("正在自动生成主题课，请等待……", 0.0f);
                }, null, true, Environment.GetFolderPath(Environment.SpecialFolder.Personal), "选择要打开的主题文件", "打开");
        }

        /// <summary>
        /// Waits one frame, then scans only the top level of the chosen folder. Files that IsSrc
        /// accepts become sources through GetGeneralSrcUrlByFile, and accepted subfolders become
        /// sources named after the folder through GetBundleSrcUrlByDirector. Every new source gets
        /// sys true and is appended after the existing rows, files first and then folders, in the
        /// order GetFiles and GetDirectories return them.
        /// </summary>
        IEnumerator WriteFolderSrcToSubjectContent(string _fullUrl)
        {
            yield return 0;
            DirectoryInfo folder = new DirectoryInfo(_fullUrl);

            FileInfo[] fileInfos = folder.GetFiles();
            for (int i = 0, iMax = fileInfos.Length; i < iMax; i++)
            {
                if (CourseEditingUtility.IsSrc(fileInfos[i].FullName))
                {
                    TFEditableSource src = new TFEditableSource("", Path.GetFileNameWithoutExtension(fileInfos[i].Name), (CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, fileInfos[i])), "", true, curSubject);
                    AddSrcItemToSubject(src, sourcesPaContent);
                }
            }

            DirectoryInfo[] folderInfos = folder.GetDirectories();
            for (int i = 0, iMax = folderInfos.Length; i < iMax; i++)
            {
                if (CourseEditingUtility.IsSrc(folderInfos[i].FullName))
                {
                    TFEditableSource src = new TFEditableSource("", folderInfos[i].Name, CourseEditingUtility.GetBundleSrcUrlByDirector(srcRootFolderPath, folderInfos[i]), "", true, curSubject);
                    AddSrcItemToSubject(src, sourcesPaContent);
                }
            }
            // The layout refresh runs once after all rows are added, not once per row.
            myCourseUpdateLayout.Refresh(true);
            TipsWinManager.Instance.CancelDyEllipsisTips();
        }

        /// <summary>
        /// Finds the source by reference and swaps it with the previous entry, since Reverse over
        /// two items is a swap. Example: in [A,B,C], moving C (i=2) reverses indices 1..2 and gives
        /// [A,C,B]. The return stops the loop from meeting the moved item again.
        /// </summary>
        void MoveUpSource(TFEditableSource willMoveSource)
        {
            for (int i = 0, iMax = willMoveSource.parentSubject.sources.Count; i < iMax; i++)
            {
                if (willMoveSource.parentSubject.sources[i] == willMoveSource)
                {
                    if (i > 0)
                    {
                        willMoveSource.parentSubject.sources.Reverse(i - 1, 2);
                        return;
                    }
                    else
                    {
                        Debug.Log("不能在向上移动了");
                    }
                }
            }
        }

        /// <summary>
        /// Reverse(i, 2) swaps entries i and i+1: in [A,B,C], moving A (i=0) gives [B,A,C]. The
        /// last entry (i = Count-1) is left in place.
        /// </summary>
        void MoveDownSource(TFEditableSource willMoveSource)
        {
            for (int i = 0, iMax = willMoveSource.parentSubject.sources.Count; i < iMax; i++)
            {
                if (willMoveSource.parentSubject.sources[i] == willMoveSource)
                {
                    if (i < iMax - 1)
                    {
                        willMoveSource.parentSubject.sources.Reverse(i, 2);
                        return;
                    }
                    else
                    {
                        Debug.Log("不能在向上移动了");
                    }
                }
            }
        }


        /// <summary>
        /// Sets buttons by sibling index: Up is off for indices 0..excludeCntAtStart, and Down is
        /// off for the last excludeCntAtLast+1 rows. With the defaults and three rows, Up is on for
        /// rows 1 and 2 and Down for rows 0 and 1. Children without Title/UpBtn are skipped but
        /// still count toward the index.
        /// </summary>
        void UpdateUpDownBtnsListInterable(Transform _parentTran, int excludeCntAtStart = 0, int excludeCntAtLast = 0)
        {
            int childCnt = _parentTran.childCount;
            for (int i = 0; i < childCnt; i++)
            {
                if (_parentTran.GetChild(i).Find("Title/UpBtn") != null)
                {
                    _parentTran.GetChild(i).Find("Title/UpBtn").GetComponent<Button>().interactable = (i <= excludeCntAtStart) ? false : true;
                    _parentTran.GetChild(i).Find("Title/DownBtn").GetComponent<Button>().interactable = (i >= childCnt - 1 - excludeCntAtLast) ? false : true;
                }
            }
            // Every add, move and initial layout of a row goes through here, so all of these mark
            // the lesson as changed; a load clears the mark once its rows are built.
            haveChanged = true;
        }

        /// <summary>
        /// Only refreshes the label; the path itself is set by the folder picker.
        /// </summary>
        public void UpdateSettingWindow()
        {
            srcRootPathtext.text = srcRootFolderPath;
        }

        /// <summary>
        /// Every choice that leaves ends with ResetPara and deactivates the parent object rather
        /// than calling CloseWindow. With no changes the user is still asked to confirm.
        /// </summary>
        public void QuitEdittingSubject()
        {
            if (haveChanged)
            {
                MsgWinManager.Instance.ShowMsg("是否保存当前主题并退出", "保存", "不保存", () =>
                {
                    SaveSubject();
                    ResetPara();
                    transform.parent.gameObject.SetActive(false);
                }, () =>
                {
                    ResetPara();
                    transform.parent.gameObject.SetActive(false);
                });
            }
            else
            {
                MsgWinManager.Instance.ShowMsg("是否退出当前主题的编辑", "确定",
                 () =>
                 {
                     ResetPara();
                     transform.parent.gameObject.SetActive(false);
                 });
            }
        }

        /// <summary>
        /// Drops the model and the document and clears the title and intro fields without firing
        /// their listeners. Unlike CloseSubject, rows stay children until Destroy completes at the
        /// end of the frame, and curSubjectFullPath is kept.
        /// </summary>
        private void ResetPara()
        {
            curSubject = null;
            root = null;
            curSubjectXDoc = null;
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
