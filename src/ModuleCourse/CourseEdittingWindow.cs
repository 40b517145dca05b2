/*
 * Edits one course at a time. A .course XML file is read into a tree of editable course, chapter,
 * subject, source and course-line objects, and a row of UI controls is built for each item. Deeper
 * rows are built lazily, the first time a row is expanded. Input-field, move and remove handlers
 * change only the object tree and set the haveChanged flag. A save then rebuilds the XML's tags,
 * content and courseLines nodes from the objects. Opening or creating a course goes OpenWindow,
 * CloseCourse, then load or create, then InitializeCouseUI. Export saves first and then packs the
 * course for the platform chosen in the platform switcher.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using UnityEngine.Events;
using System.Collections;
using SimpleFileBrowser;
using System.Threading;
using System.Linq;
using GeneralBehaviour;

namespace ModuleCourse
{
    /// <summary>
    /// Every control is reached through Find on fixed child paths, such as
    /// "CourseEditWin/Title/name" under this object and "Title/UpBtn" inside each row prefab,
    /// followed by GetComponent. Those children must exist with the expected components, or the
    /// lookups throw.
    /// </summary>
    public class CourseEdittingWindow : MonoBehaviour
    {
        internal static PlatformType curPlatformType;

        /// <summary>
        /// Flags unsaved edits. It is set by every edit, move and remove handler and by each
        /// UpdateUpDownBtnsListInterable call. It is cleared by UpdateCoursesXDoc, CloseCourse and
        /// the end of InitializeCouseUI. NewCourse and ExitEdittingCourse read it to decide whether
        /// to offer a save.
        /// </summary>
        bool haveChanged = false;

        /// <summary>
        /// Static, so the choice is shared by every instance and survives closing and reopening the
        /// window. When false, each create or load points srcRootFolderPath at the Srcs folder
        /// beside the course file. When true, the folder picked through setSrcRootPathBtn is kept.
        /// </summary>
        static bool usingSrcLib = false;

        /// <summary>
        /// Base folder for the source urls built by CourseEditingUtility.GetGeneralSrcUrlByFile and
        /// GetBundleSrcUrlByDirector. It is also the start folder of several dialogs. Being static,
        /// it outlives the course it was set for.
        /// </summary>
        static string srcRootFolderPath;//资源文件根目录

        /// <summary>
        /// Path of the .course file being edited. It is set by CreateCourse and LoadCourseContent
        /// and read by the save button, export and exit. CloseCourse leaves it in place.
        /// </summary>
        private string curCourseFullPath;

        /// <summary>
        /// Object tree of the open course. It is what gets saved, since UpdateCoursesXDoc rewrites
        /// the XML from it.
        /// </summary>
        TFEditableCourse curCourse;
        string curCourseName;
        /// <summary>
        /// XML of the open course. Null means no course is open, which SaveCourse and
        /// OpenDialogForImportingCourseFromFolder check. CloseCourse sets it to null.
        /// </summary>
        XmlDocument curCourseXDoc;
        /// <summary>
        /// The course element. UpdateCoursesXDoc writes the name attribute and the intro text under
        /// it.
        /// </summary>
        XmlNode root;
        XmlNode chapterPaXNode;

        //左侧章节编辑列表UI
        public GameObject coursePanel;
        public GameObject courseLinePanel;
        public Button courseChapterButton;
        public Button courseLinesListButton;
        /// <summary>
        /// Images of the two tab buttons. Their alpha, 0.75 or 0.5, marks the active tab.
        /// </summary>
        Image courseChapterImg;
        Image courseLinesListImg;
        [Space(5)]
        public RectTransform chapterPaContent;
        public RectTransform chapterItemPrefab;
        public RectTransform subjectItemPrefab;
        public RectTransform srcItemPrefab;

        [Space]
        public RectTransform courseLinePaContent;
        public RectTransform courseLineItemPrefab;
        public RectTransform courseLineSrcItemPrefab;
        public RectTransform courseLineAddBtnPrefab;
        /// <summary>
        /// Add-course-line button made for each opened course. It is kept last so that the list's
        /// down-button limit can leave it out.
        /// </summary>
        private RectTransform courseLineAddButtonRT;
        private XmlNode courseLinePaXNode;
        private XmlNode curSubXN;

        //添加章按钮的预设
        public RectTransform addChapterButtonRectTranPrefab;
        /// <summary>
        /// Add-chapter button made for each opened course. AddChapterItemToCourse moves it back to
        /// last place after each new chapter row.
        /// </summary>
        private RectTransform addChapterButtonRectTran;
        private Button addChapterButton;

        //用于更新课程章节Layout的脚本
        public UpdateLayout myCourseUpdateLayout;
        //用于更新课程课程线Layout的脚本
        public UpdateLayout myCourseLineUpdateLayout;
        //显示隐藏自己的组件
        public ShowOrHideBehavior myShowOrHideBehavior;

        [Space(16)]
        public Button backBtn;
        public Button newCourseBtn;
        public Button openCourseBtn;
        public Button saveCourseBtn;
        public Button exportBtn;

        public Button setSrcRootPathBtn;
        public Text srcRootPathtext;
        public Toggle usingSrcLibToggle;

        public PlatformSwitcher platformSwitcher;


        private void Awake()
        {
            // Falls back to an alpha-based show/hide component when none is attached, so that
            // OpenWindow and CloseWindow have one to call.
            myShowOrHideBehavior = this.GetComponent<ShowOrHideBehavior>();
            if (myShowOrHideBehavior == null)
            {
                myShowOrHideBehavior = gameObject.AddComponent<UIShowHideViaAlpha>();
            }
        }


        // Start is called before the first frame update
        void Start()
        {
            // Back asks about unsaved changes before closing; see ExitEdittingCourse.
            backBtn.onClick.AddListener(delegate { ExitEdittingCourse(); });

            newCourseBtn.onClick.AddListener(NewCourse);

            openCourseBtn.onClick.AddListener(OpenCourse);

            // Passing the current path takes SaveCourse's direct-save branch, so no dialog
            // appears.
            saveCourseBtn.onClick.AddListener(() => { SaveCourse(curCourseFullPath); });

            // The switcher is shown and given the export as a callback. When it runs, the export
            // happens only if the current course file exists on disk; otherwise a tip is shown.
            exportBtn.onClick.AddListener(() =>
            {
                platformSwitcher.gameObject.SetActive(true);
                platformSwitcher.SelectPlatform(() =>
                {
                   if (File.Exists(curCourseFullPath))
                    {
                        ExportCoursePackage(curCourseFullPath);
                    }
                    else
                    {
                        TipsWinManager.Instance.ShowTips("没有需要导出的课程");
                    }
                });
            });

            setSrcRootPathBtn.onClick.AddListener(delegate
            {
                // The true argument makes this a folder pick. The chosen folder becomes the
                // library root, and the path label is refreshed through UpdateSettingWindow.
                FileBrowser.ShowLoadDialog((str) =>
                {
                    srcRootFolderPath = str; UpdateSettingWindow();
                }, null, true,
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    "选择库文件目录文件夹", "确定");
            });

            usingSrcLibToggle.onValueChanged.AddListener(delegate (bool b)
            {
                // The path button is usable only while the library is on. The label is refreshed
                // either way.
                usingSrcLib = b;
                this.setSrcRootPathBtn.interactable = usingSrcLib;

                srcRootPathtext.text = srcRootFolderPath;
            });

            // SetIsOnWithoutNotify copies the static state into the toggle without firing the
            // listener above. That is why the next two lines do the listener's work by hand.
            usingSrcLibToggle.SetIsOnWithoutNotify(usingSrcLib);
            this.setSrcRootPathBtn.interactable = usingSrcLib;
            srcRootPathtext.text = srcRootFolderPath;

            this.courseChapterImg = courseChapterButton.GetComponent<Image>();
            this.courseLinesListImg = courseLinesListButton.GetComponent<Image>();
            courseChapterButton.onClick.AddListener(delegate { SetChapterMode(); });
            courseLinesListButton.onClick.AddListener(delegate { SetCourseLineMode(); });

            // The chapter tab is the default. CloseWindow then keeps the window hidden until a
            // course is created or opened.
            SetChapterMode();

            CloseWindow();
        }

        private void SetChapterMode()
        {
            // The active tab gets alpha 0.75 and the other 0.5. Only the chapter panel is shown,
            // and its layout is refreshed.
            this.courseChapterImg.color = new Color(courseChapterImg.color.r, courseChapterImg.color.g, courseChapterImg.color.b, 0.75f);
            this.courseLinesListImg.color = new Color(courseLinesListImg.color.r, courseLinesListImg.color.g, courseLinesListImg.color.b, 0.5f);

            this.coursePanel.SetActive(true);
            this.courseLinePanel.SetActive(false);

            this.myCourseUpdateLayout.Refresh(true);
        }

        private void SetCourseLineMode()
        {
            // Mirror of SetChapterMode: the course-line tab gets alpha 0.75, its panel is shown,
            // and its layout is refreshed.
            this.courseChapterImg.color = new Color(courseChapterImg.color.r, courseChapterImg.color.g, courseChapterImg.color.b, 0.5f);
            this.courseLinesListImg.color = new Color(courseLinesListImg.color.r, courseLinesListImg.color.g, courseLinesListImg.color.b, 0.75f);

            this.coursePanel.SetActive(false);
            this.courseLinePanel.SetActive(true);

            this.myCourseLineUpdateLayout.Refresh(true);
        }

        /// <summary>
        /// 新建课程
        /// </summary>
        public void NewCourse()
        {
            // With unsaved edits, Save runs SaveCourse(""), which writes to curCourseFullPath when
            // one is set, and then starts the new course. Don't Save starts it at once.
            if (haveChanged)
            {
                MsgWinManager.Instance.ShowMsg("是否保存当前课程", "保存", "不保存",
                delegate { SaveCourse(""); NewCourseFile(); }, () => NewCourseFile());
            }
            else
            {
                NewCourseFile();
            }
        }

        void NewCourseFile()
        {
            // The open course is cleared before the dialog appears. Cancelling therefore leaves
            // the window shown with no course loaded.
            OpenWindow();

            CloseCourse();

            // Limits the dialog to .course files. The chosen path goes to CreateCourse.
            FileBrowser.SetFilters(false, ".course");
            FileBrowser.SetDefaultFilter(".course");
            FileBrowser.ShowSaveDialog(CreateCourse, null, false,
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                "新建课程", "新建");
        }

        /// <summary>
        /// 根据选择的保存文件路径，新建课程
        /// </summary>
        /// <param name="_path">保存路径“/课程名.course”</param>
        void CreateCourse(string _path)
        {
            // The Srcs folder is made even when a library root is in use. Every ".course" in the
            // path is replaced, so "Desktop/Math.course" gives "Desktop/MathSrcs".
            CreateCourseSrcFolder(_path);
            if (!usingSrcLib)
            {
                // Without the library, sources are resolved against that same Srcs folder.
                srcRootFolderPath = _path.Replace(".course", "Srcs");
            }

            //获取课程资源文件夹名，新建课程Xml文件
            Debug.Log("_path:" + _path);
            curCourseFullPath = _path;
            //新建课程Xml文件
            curCourseXDoc = new XmlDocument();
            XmlDeclaration xmlDeclaration = curCourseXDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            //将声明添加到xml文档的根节点之前
            curCourseXDoc.InsertBefore(xmlDeclaration, curCourseXDoc.DocumentElement);
            // Builds the skeleton that ParseCourseContent and UpdateCoursesXDoc look up by path: a
            // course root holding intro, tags, content and courseLines children.
            root = curCourseXDoc.CreateElement("course");//course根节点
            curCourseXDoc.AppendChild(root);//root插入Xml文档
            (root as XmlElement).SetAttribute("name", Path.GetFileNameWithoutExtension(_path));
            // The document holds only the declaration and the root at this point. This
            // document-level lookup therefore finds nothing, and a new intro element is made under
            // the root.
            var introXE = curCourseXDoc.SelectSingleNode("intro") as XmlElement;//创建简要节点中的简要文本
            if (introXE == null)
            {
                introXE = curCourseXDoc.CreateElement("intro");
                root.AppendChild(introXE);
            }
            introXE.InnerText = "";
            root.AppendChild(introXE);
            XmlElement tagsXE = curCourseXDoc.CreateElement("tags");//tags节点，用于存储多个子节点tag
            root.AppendChild(tagsXE);
            chapterPaXNode = curCourseXDoc.CreateElement("content");//chapter的父节点“content”
            root.AppendChild(chapterPaXNode);//父节点写入xml文档

            // courseLines is created here, while ParseCourseContent adds it to older files that
            // lack it. Either way, saving can find course/courseLines.
            courseLinePaXNode = curCourseXDoc.CreateElement("courseLines");
            root.AppendChild(courseLinePaXNode);

            //将课程UI基于文件做进一步的初始化
            curCourse = new TFEditableCourse("", "未命名课程", "输入课程简介", "", curCourseXDoc);
            //创建课程文件的第一步是：保存课程文件，以更新课程xml中的内容
            CourseEditingUtility.SaveXML(curCourseXDoc, curCourseFullPath);
            //初始化界面，按照curCourse中存储的xml，创建控件
            InitializeCouseUI(curCourse);
        }

        private void CreateCourseSrcFolder(string _path)
        {
            // Derives the Srcs path the same way as CreateCourse and creates it only when missing.
            var srcFolderPath = _path.Replace(".course", "Srcs");
            DirectoryInfo directory = new DirectoryInfo(srcFolderPath);
            if (!directory.Exists)
            {
                directory.Create();
            }
        }

        internal void OpenCourse(string _fullUrl)
        {
            // Opens a known file without a dialog, in the same order as the dialog version: show,
            // clear, load.
            OpenWindow();
            CloseCourse();
            LoadCourseContent(_fullUrl);
        }

        /// <summary>
        /// 弹出选择课程文件的窗口
        /// </summary>
        public void OpenCourse()
        {
            OpenWindow();
            CloseCourse();
            // Only .course files are offered. The chosen path goes to LoadCourseContent.
            FileBrowser.SetFilters(false, ".course");
            FileBrowser.ShowLoadDialog(LoadCourseContent, null, false,
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                "选择要打开的课程文件", "打开");
        }

        /// <summary>
        /// 加载课程内容
        /// </summary>
        /// <param name="_path"></param>
        private void LoadCourseContent(string _path)
        {
            // Without the library, the Srcs folder beside the opened file becomes the source root,
            // as in CreateCourse.
            if (!usingSrcLib)
            {
                srcRootFolderPath = _path.Replace(".course", "Srcs");
            }

            curCourseFullPath = _path;

            //直接读取文本
            string content = File.ReadAllText(curCourseFullPath);
            // A missing file makes File.ReadAllText throw, and malformed XML makes LoadXml throw,
            // so no partial course is built.
            ParseCourseContent(content);
        }
        #region 按照Rect_xxx的层级展开处理
        /// <summary>
        /// 解析课程内容，并将相关信息考虑到UI控件上
        /// </summary>
        /// <param name="content"></param>
        private void ParseCourseContent(string content)
        {
            curCourseXDoc = new XmlDocument();
            curCourseXDoc.LoadXml(content);
            // Expects a course root element, since every later lookup goes through root.
            root = curCourseXDoc.SelectSingleNode("course");//根节点，即course节点


            // Each tag text gets a leading '|', and the first '|' is then stripped. Tags "a" and
            // "b" give "|a|b" and then "a|b". With no tags the result stays "". The tags field
            // edits this joined form, and UpdateCoursesXDoc splits it back on '|'.
            string tags = "";
            XmlNodeList tagXNs = root.SelectNodes("tags/tag");
            for (int i = 0, len = tagXNs.Count; i < len; i++)
            {
                tags += "|";
                tags += tagXNs[i].InnerText;
            }
            if (tags.StartsWith("|"))
            {
                tags = tags.Remove(0, 1);
            }
            //创建一个课程，将课程xml中的内容 整理进课程类
            curCourse = new TFEditableCourse(
                                "",//暂时没有使用的Id
                                root.Attributes["name"].Value,
                                root.SelectSingleNode("intro").InnerText,
                                tags,
                                curCourseXDoc
                                );

            //处理章节内容
            chapterPaXNode = root.SelectSingleNode("content");

            // Chapter and subject elements need id, name and intro attributes. Source elements
            // need id, name, url and para. Only sys may be absent; any other missing attribute
            // makes the indexer return null and .Value throw.
            var chapterXNs = root.SelectNodes("content/chapter");//所有章节标签集合
            for (int i = 0, len = chapterXNs.Count; i < len; i++)
            {
                //chapter章创建
                TFEditableChapter chapter = new TFEditableChapter(
                    chapterXNs[i].Attributes["id"].Value,
                    chapterXNs[i].Attributes["name"].Value,
                    chapterXNs[i].Attributes["intro"].Value,
                    curCourse
                    );
                // Subjects are read from the direct subject children of each chapter, in file
                // order, which becomes list order.
                var subjectXNs = chapterXNs[i].SelectNodes("subject");//所有主题标签集合
                for (int j = 0, len2 = subjectXNs.Count; j < len2; j++)
                {
                    //subject主题
                    TFEditableSubject subject = new TFEditableSubject(
                        subjectXNs[j].Attributes["id"].Value,
                        subjectXNs[j].Attributes["name"].Value,
                        subjectXNs[j].Attributes["intro"].Value,
                        chapter
                       );
                    // Sources are read from the direct src children of each subject, in file
                    // order.
                    var srcXNs = subjectXNs[j].SelectNodes("src");//所有资源标签集合
                    for (int k = 0, len3 = srcXNs.Count; k < len3; k++)
                    {
                        //src资源
                        new TFEditableSource(srcXNs[k].Attributes["id"].Value,
                            srcXNs[k].Attributes["name"].Value,
                            srcXNs[k].Attributes["url"].Value,
                            srcXNs[k].Attributes["para"].Value,
                            srcXNs[k].Attributes["sys"] != null ? srcXNs[k].Attributes["sys"].Value.ToLower() == "true" : false,
                            subject);
                    }
                }
            }


            // Files without a courseLines element get one appended, so that a later save can find
            // course/courseLines.
            courseLinePaXNode = root.SelectSingleNode("courseLines");
            if (courseLinePaXNode == null)
            {
                courseLinePaXNode = root.AppendChild(curCourseXDoc.CreateElement("courseLines"));
            }
            XmlNodeList courseLineXNs = root.SelectNodes("courseLines/courseLine");//所有课程线标签集合
            Debug.Log("clfs.count " + courseLineXNs.Count);
            // Course-line elements need id, name, intro and url attributes.
            for (int i = 0, len = courseLineXNs.Count; i < len; i++)
            {
                TFEditableCourseLine courseLine = new TFEditableCourseLine(
                    courseLineXNs[i].Attributes["id"].Value,
                    courseLineXNs[i].Attributes["name"].Value,
                    courseLineXNs[i].Attributes["intro"].Value,
                    courseLineXNs[i].Attributes["url"].Value,
                    curCourse
                    );

                // Course-line sources follow the same attribute rules as subject sources. sys is
                // true only when the attribute is present and equals "true" in any letter case.
                var courseLineSrcXNs = courseLineXNs[i].SelectNodes("src");//所有资源标签集合
                for (int j = 0, len2 = courseLineSrcXNs.Count; j < len2; j++)
                {
                    //创建一个资源，将资源xml中的内容 整理进资源类
                    new TFEditableSource(courseLineSrcXNs[j].Attributes["id"].Value,
                        courseLineSrcXNs[j].Attributes["name"].Value,
                        courseLineSrcXNs[j].Attributes["url"].Value,
                        courseLineSrcXNs[j].Attributes["para"].Value,
                        courseLineSrcXNs[j].Attributes["sys"] != null ? courseLineSrcXNs[j].Attributes["sys"].Value.ToLower() == "true" : false,
                        courseLine);
                }
            }

            //将课程UI基于文件做进一步的初始化
            InitializeCouseUI(curCourse);
        }

        /// <summary>
        /// 按照课程实例完成课程UI 的最终结果
        /// </summary>
        /// <param name="_course"></param>
        private void InitializeCouseUI(TFEditableCourse _course)
        {
            // Builds the title fields and both lists from _course. It runs once per created or
            // opened course, after CloseCourse has emptied the lists.
            curCourse = _course;
            //处理右侧的导入课程按钮
            Button importFolderButton = transform.Find("CourseEditWin/Title/ImportBtn").GetComponent<Button>();
            // The title controls live as long as the window. Old listeners are therefore removed
            // first; otherwise each opened course would add another handler bound to an older
            // course object.
            importFolderButton.onClick.RemoveAllListeners();
            importFolderButton.onClick.AddListener(delegate
            {
                Debug.Log("从指定文件夹读取自动生成课程文件");
                FileBrowser.ShowLoadDialog((_url) =>
                {
                    // A cancellable waiting tip is shown, and the folder scan runs as a coroutine
                    // on this component. The coroutine clears the tip when it finishes.
                    TipsWinManager.Instance.ShowDyEllipsisTipsNeedCancel("正在自动生成课程，请等待");
                    //在资源包完成加载后自动写入课程文件资源
                    StartCoroutine(WriteFolderSrcToCourseContent(_url));//从指定文件夹内写入课程文件资源
                }, null, true, null, "Load", "Select");
            });

            //课程名称的文本内容输入框的处理
            InputField courseNameIF = transform.Find("CourseEditWin/Title/name").GetComponent<InputField>();
            // The text is set before the listener is added, so filling the field here does not
            // write back or set haveChanged.
            courseNameIF.text = curCourse.name;
            courseNameIF.onValueChanged.RemoveAllListeners();
            courseNameIF.onValueChanged.AddListener(delegate (string str) { curCourse.name = str; haveChanged = true; });

            //课程简介的文本输入框的处理
            InputField courseIntroIF = transform.Find("CourseEditWin/Title/intro").GetComponent<InputField>();
            courseIntroIF.text = curCourse.intro;
            courseIntroIF.onValueChanged.RemoveAllListeners();
            courseIntroIF.onValueChanged.AddListener(delegate (string _str) { curCourse.intro = _str; haveChanged = true; });

            //课程标签的文本输入框的处理
            InputField tagsIF = transform.Find("CourseEditWin/Title/tags").GetComponent<InputField>();
            tagsIF.text = curCourse.tags;
            tagsIF.onValueChanged.RemoveAllListeners();
            tagsIF.onValueChanged.AddListener(delegate (string _str) { curCourse.tags = _str; haveChanged = true; });

            //章节视图中所有章元素并列显示和 添加章节功能
            addChapterButtonRectTran = Instantiate(addChapterButtonRectTranPrefab, chapterPaContent);

            addChapterButton = addChapterButtonRectTran.GetComponentInChildren<Button>();
            addChapterButton.onClick.RemoveAllListeners();
            addChapterButton.onClick.AddListener(delegate { CreateChapter(); });

            // Loaded chapters are added without their subject rows. Those rows are built on the
            // first expand click.
            for (int i = 0, len = curCourse.chapters.Count; i < len; i++)
            {
                AddChapterItemToCourse(curCourse.chapters[i], chapterPaContent, false);
            }

            // (0, 1) means chapter rows start at index 0, and the last child, the add button, is
            // left out of the down limit.
            UpdateUpDownBtnsListInterable(chapterPaContent, 0, 1);

            myCourseUpdateLayout.Refresh(true);

            // Created after the chapter list and before the course-line rows.
            // AddCourseLineItemToUIList then moves it below each row it adds.
            courseLineAddButtonRT = Instantiate(courseLineAddBtnPrefab, courseLinePaContent);
            courseLineAddButtonRT.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
            courseLineAddButtonRT.GetComponentInChildren<Button>().onClick.AddListener(delegate { CreateCourseLine(); });

            for (int i = 0, len = curCourse.courseLines.Count; i < len; i++)
            {
                AddCourseLineItemToUIList(curCourse.courseLines[i], courseLinePaContent);
            }
            UpdateUpDownBtnsListInterable(courseLinePaContent, 0, 1);
            myCourseLineUpdateLayout.Refresh(true);
            // Building the rows marks a change; a course just created or opened has none yet.
            haveChanged = false;
        }

        #region 创建章-》主题-》资源
        private void CreateChapter()
        {
            TFEditableChapter c = new TFEditableChapter(curCourse.chapters.Count.ToString(), "新建章", "", curCourse);
            AddChapterItemToCourse(c, chapterPaContent, true);
            myCourseUpdateLayout.Refresh(true);
        }

        private RectTransform AddChapterItemToCourse(TFEditableChapter _chapter, RectTransform chapterPaRT, 
            bool _addSubjectImmediately = true)
        {
            // Row layout: child 0 is the Title bar, and any later children are subject rows. The
            // expand handler and CreateSubject's childCount check depend on this order.
            RectTransform rt = Instantiate(chapterItemPrefab, chapterPaRT);
            rt.Find("Title/id").GetComponent<Text>().text = _chapter.id;//章的名称置灰
            InputField nameIF = (rt.Find("Title/name")).GetComponent<InputField>();
            //“标题”面板中的章名文本框的内容输入监听
            nameIF.text = _chapter.name;
            // Each field writes straight into the chapter object. The XML changes only on save.
            nameIF.onValueChanged.AddListener((str) => { _chapter.name = str; haveChanged = true; });

            InputField introIF = (rt.Find("Title/intro")).GetComponent<InputField>();
            //“标题”面板中的简介文本框的内容输入监听
            introIF.text = _chapter.intro;
            introIF.onValueChanged.AddListener((str) => { _chapter.intro = str; haveChanged = true; });

            //章中加载当前章对应的整个文件夹内所有资源
            (rt.Find("Title/ImportBtn")).GetComponent<Button>().onClick.AddListener(delegate
            {
                Debug.Log("从指定文件夹读取自动生成课程文件");
                // Folder pick: each subfolder becomes a new subject of this chapter; see
                // WriteFolderSrcToChapter.
                FileBrowser.ShowLoadDialog((_url) => { WriteFolderSrcToChapter(_url, _chapter, rt); }, null, true, null, "Load", "Select");
            });

            //“标题”面板中的上移按钮功能完善
            Button upBtn = (rt.Find("Title/UpBtn")).GetComponent<Button>();
            upBtn.onClick.AddListener(delegate
            {
                // The row moves first and then the list, each by one neighbour, so row order and
                // list order stay in step. The button states are then recomputed for the new first
                // and last rows.
                rt.SetSiblingIndex(rt.GetSiblingIndex() - 1);
                MoveUpChapter(_chapter);
                UpdateUpDownBtnsListInterable(chapterPaRT, 0, 1);
            });

            //“标题”面板中的下移按钮功能完善
            Button downBtn = (rt.Find("Title/DownBtn")).GetComponent<Button>();
            downBtn.onClick.AddListener(delegate
            {
                rt.SetSiblingIndex(rt.GetSiblingIndex() + 1);
                MoveDownChapter(_chapter);
                UpdateUpDownBtnsListInterable(chapterPaRT, 0, 1);
            });

            //“标题”面板中的关闭按钮功能完善
            (rt.Find("Title/CloseBtn")).GetComponent<Button>().onClick.AddListener(() => {
                // Removes both the row and the chapter from its course's list. Later chapters keep
                // their ids.
                RemoveChapter(_chapter, rt);
            });

            //当前章是重新加载 还是默认带有的章 ，如果是新增的章：
            //创建子UI；按照章节结构，创建主题；
            if (_addSubjectImmediately)
            {
                // New chapters pass true; loaded ones pass false and get their subject rows from
                // the first expand click instead.
                for (int i = 0, len = _chapter.subjects.Count; i < len; i++)
                {
                    AddSubjectItemToChapter(_chapter.subjects[i], rt);
                }
            }


            //创建主题按钮的又一种编辑功能：

            (rt.Find("Title/AddSub")).GetComponentInChildren<Button>().onClick.AddListener(delegate { CreateSubject(_chapter, rt); });


            //“标题”面板中 视图折叠、展开按钮 的功能完善
            (rt.Find("Title/Icon")).GetComponent<Button>().onClick.AddListener(() =>
            {
                // On the first click, a row with only its Title gets its subject rows built. Later
                // clicks flip every child after Title to the opposite of child 1's state, for
                // example all shown to all hidden. A chapter with no subjects stays at one child,
                // so each click only runs the empty build again.
                if (rt.childCount > 1)
                {
                    var b = rt.GetChild(1).gameObject.activeInHierarchy;
                    for (int j = 1, len2 = rt.childCount; j < len2; j++)
                    {
                        rt.GetChild(j).gameObject.SetActive(!b);
                    }
                    myCourseUpdateLayout.Refresh(false);
                }
                else
                {
                    Debug.Log(_chapter.subjects.Count);
                    for (int j = 0; j < _chapter.subjects.Count; j++)
                    {
                        AddSubjectItemToChapter(_chapter.subjects[j], rt);
                    }
                    myCourseUpdateLayout.Refresh(true);
                }
            });

            // Keeps the add button below the new row. Both lists' button states are then
            // recounted, and each call sets haveChanged.
            addChapterButtonRectTran.transform.SetAsLastSibling();
            UpdateUpDownBtnsListInterable(chapterPaRT, 0, 1);
            UpdateUpDownBtnsListInterable(courseLinePaContent, 0, 1);
            return rt;
        }

        private void RemoveChapter(TFEditableChapter _chapter , RectTransform _chapterRT)
        {
            // The row is destroyed, and the chapter leaves its parent course's list, so it is not
            // written on the next save.
            Destroy(_chapterRT.gameObject);
            _chapter.parentCourse.chapters.Remove(_chapter);
            haveChanged = true;
            myCourseUpdateLayout.Refresh(true);
        }

        private void CreateSubject(TFEditableChapter _parentChapter, RectTransform subjectPaRT)
        {
            // A loaded row whose items were never expanded builds them first (its Icon click),
            // so the rows keep the order of the list the new item is appended to.
            if (subjectPaRT.childCount == 1)
            {
                subjectPaRT.Find("Title/Icon").GetComponent<Button>().onClick.Invoke();
            }
            // The id is the subject count at creation time, for example "2" for a chapter that
            // already lists two subjects. Name and intro start empty.
            TFEditableSubject subject = new TFEditableSubject(
                _parentChapter.subjects.Count.ToString(), "", "", _parentChapter);
            AddSubjectItemToChapter(subject, subjectPaRT);
        }

        private RectTransform AddSubjectItemToChapter(TFEditableSubject _sub, RectTransform _subjectPaRT)
        {
            // Subject row layout: child 0 is Title, and later children are source rows, built on
            // first expand or as sources are added.
            RectTransform rtT = Instantiate(subjectItemPrefab, _subjectPaRT);
            rtT.Find("Title/id").GetComponent<Text>().text = _sub.id;
            InputField nameIF = (rtT.Find("Title/name")).GetComponent<InputField>();
            nameIF.text = _sub.name;
            nameIF.onValueChanged.AddListener((str) => { _sub.name = str; haveChanged = true; });
            InputField introIF = (rtT.Find("Title/intro")).GetComponent<InputField>();
            introIF.text = _sub.intro;
            introIF.onValueChanged.AddListener((str) => { _sub.intro = str; haveChanged = true; });
            //“主题”面板中的关闭按钮功能完善
            (rtT.Find("Title/CloseBtn")).GetComponent<Button>().onClick.AddListener(() => { RemoveSubject(_sub, rtT); });
            (rtT.Find("Title/Icon")).GetComponent<Button>().onClick.AddListener(() =>
            {
                // Same build-then-toggle logic as the chapter row, applied to this subject's
                // sources.
                if (rtT.childCount > 1)
                {
                    var b = rtT.GetChild(1).gameObject.activeInHierarchy;
                    for (int j = 1, len3 = rtT.childCount; j < len3; j++)
                    {
                        rtT.GetChild(j).gameObject.SetActive(!b);
                    }

                    myCourseUpdateLayout.Refresh(false);
                }
                else
                {
                    Debug.Log($"_sub .sources .Count : {_sub.sources.Count}");
                    for (int j = 0, len3 = _sub.sources.Count; j < len3; j++)
                    {
                        AddSrcItemToSubject(_sub.sources[j], rtT);
                    }

                    myCourseUpdateLayout.Refresh(true);
                }

            });
            //资源文件弹窗
            (rtT.Find("Title/AddSrc")).GetComponentInChildren<Button>().onClick.AddListener(delegate
            {
                // Switches the shared file browser to show all files, because new and open leave
                // it filtered to .course.
                FileBrowser.SetFilters(true, "");
                FileBrowser.ShowLoadDialog((str) =>
                {
                    AddSrcToSubject(str, _sub, rtT);
                }, null, false,
                   Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                   "Load", "Select");
            });
            //加载主题中文件夹内资源按钮
            (rtT.Find("Title/ImportBtn")).GetComponent<Button>().onClick.AddListener(delegate
            {
                Debug.Log("批量指定文件夹内资源加入主题资源列表");
                // Folder pick: files and subfolders directly inside become sources of this
                // subject; see WriteFolderSrcToSubject.
                FileBrowser.ShowLoadDialog((_url) => { WriteFolderSrcToSubject(_url, _sub, rtT); }, null, true, null, "Load", "Select");
            });

            (rtT.Find("Title/UpBtn")).GetComponent<Button>().onClick.AddListener(delegate
            {
                // The no-argument call uses the defaults (1, 0). Child 0 of the chapter row is its
                // Title, so subjects start at index 1, and no add button follows them.
                rtT.SetSiblingIndex(rtT.GetSiblingIndex() - 1);
                MoveUpSubject(_sub);
                UpdateUpDownBtnsListInterable(_subjectPaRT);
            });

            (rtT.Find("Title/DownBtn")).GetComponent<Button>().onClick.AddListener(delegate
            {
                rtT.SetSiblingIndex(rtT.GetSiblingIndex() + 1);
                MoveDownSubject(_sub);
                UpdateUpDownBtnsListInterable(_subjectPaRT);
            });

            // Recomputes every sibling subject's buttons, so the previous last subject gets its
            // down button back.
            UpdateUpDownBtnsListInterable(_subjectPaRT);
            myCourseUpdateLayout.Refresh(true);
            return rtT;
        }

        private void RemoveSubject(TFEditableSubject _sub, RectTransform _subjectRT)
        {
            // Removes the row and drops the subject from its parent chapter's list.
            Destroy(_subjectRT.gameObject);
            _sub.parentChapter.subjects.Remove(_sub);
            haveChanged = true;
            myCourseUpdateLayout.Refresh(true);
        }

        private void AddSrcToSubject(string path, TFEditableSubject parentSub, RectTransform srcParentRT)
        {
            // Builds the loaded items' rows first, as CreateSubject does.
            if (srcParentRT.childCount == 1)
            {
                srcParentRT.Find("Title/Icon").GetComponent<Button>().onClick.Invoke();
            }
            // A picked file gets an empty id, its file name without extension as name, a url
            // relative to srcRootFolderPath, an empty para and sys false.
            TFEditableSource src = new TFEditableSource("",
                Path.GetFileNameWithoutExtension(path),
                CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, new FileInfo(path)),
                "", false, parentSub);
            AddSrcItemToSubject(src, srcParentRT);

            myCourseUpdateLayout.Refresh(true);
        }

        private void AddSrcItemToSubject(TFEditableSource _src, RectTransform _srcPaContent)
        {
            // Serves both loaded and new subject sources. The close button is wired only when
            // CourseEditingUtility.CanDelete allows it, and is left inactive otherwise.
            RectTransform srcRT = Instantiate(srcItemPrefab, _srcPaContent);

            Text idTxt = srcRT.Find("Title/id").GetComponent<Text>();
            idTxt.text = _src.id;
            InputField nameIF = srcRT.Find("Title/name").GetComponent<InputField>();
            nameIF.text = _src.name;
            nameIF.onValueChanged.AddListener((str) => { _src.name = str; haveChanged = true; });
            Toggle scoreToggle = srcRT.Find("Title/Icon/Toggle").GetComponent<Toggle>();
            // Turning the toggle on sets the id to the url's file name plus "-Score", and off to
            // the bare file name. The id label is updated to match.
            scoreToggle.onValueChanged.AddListener((b) => { _src.id = GetScoreSrcID(b, _src.url); idTxt.text = _src.id; haveChanged = true; });

            InputField urlIF = srcRT.Find("Title/urlInputField").GetComponent<InputField>();
            // The url field only displays the url. The url itself changes through the urlReset
            // dialog below.
            urlIF.text = _src.url;

            Button urlButton = srcRT.Find("Title/urlReset").GetComponent<Button>();
            urlButton.onClick.AddListener(delegate
            {
                FileBrowser.SetFilters(true, "");
                // The dialog starts at the source's current location under the root. After a pick,
                // the id is recomputed from the new url using the toggle's current state.
                FileBrowser.ShowLoadDialog((str) =>
                {
                    SetSrcUrl(str, _src, srcRT);
                    _src.id = GetScoreSrcID(scoreToggle.isOn, _src.url);
                    idTxt.text = _src.id;
                }, null, false,
                   srcRootFolderPath + "/" + _src.url,
                   "Load", "Select");
            });
            InputField paraIF = srcRT.Find("Title/para").GetComponent<InputField>();
            paraIF.text = _src.para;
            paraIF.onValueChanged.AddListener((str) => { _src.para = str; haveChanged = true; });
            Button srcCloseBtn = srcRT.Find("Title/CloseBtn").GetComponent<Button>();
            if (CourseEditingUtility.CanDelete(_src))
            {
                srcCloseBtn.interactable = true;
                srcCloseBtn.onClick.AddListener(delegate { RemoveSrcFromSubject(_src, srcRT); });
            }
            else
            {
                srcCloseBtn.interactable = false;
            }
            (srcRT.Find("Title/UpBtn")).GetComponent<Button>().onClick.AddListener(delegate
            {
                srcRT.SetSiblingIndex(srcRT.GetSiblingIndex() - 1);
                MoveUpSource(_src);
                // (1, 0): child 0 of the subject row is its Title, so source rows start at index
                // 1.
                UpdateUpDownBtnsListInterable(_srcPaContent, 1);
            });

            (srcRT.Find("Title/DownBtn")).GetComponent<Button>().onClick.AddListener(delegate
            {
                srcRT.SetSiblingIndex(srcRT.GetSiblingIndex() + 1);
                MoveDownSource(_src);
                UpdateUpDownBtnsListInterable(_srcPaContent, 1);
            });

            UpdateUpDownBtnsListInterable(_srcPaContent, 1);
        }

        private void SetSrcUrl(string _path, TFEditableSource _src, RectTransform srcRectTran)
        {
            // Turns the absolute picked path into a url relative to srcRootFolderPath, stores it
            // and shows it in the row.
            _src.url = CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, new FileInfo(_path));
            var urlIF = srcRectTran.Find("Title/urlInputField").GetComponent<InputField>();
            urlIF.text = _src.url;
            haveChanged = true;
        }

        private string GetScoreSrcID(bool b, string path)
        {
            // Only the file name counts, and folders and extension are dropped.
            // "models/car.prefab" gives "car", or "car-Score" when b is true.
            var idS = Path.GetFileNameWithoutExtension(path);
            if (b)
            {
                return idS + "-Score";//bundle的path
            }
            else
            {
                return idS;
            }
        }

        private void RemoveSrcFromSubject(TFEditableSource _src, RectTransform _srcRT)
        {
            // Removes the row and drops the source from its parent subject's list.
            Destroy(_srcRT.gameObject);
            _src.parentSubject.sources.Remove(_src);
            haveChanged = true;
            myCourseUpdateLayout.Refresh(true);
        }

        private void RemoveSrcFromCourseLine(TFEditableSource _src, RectTransform _srcRT)
        {
            // Removes the row and drops the source from its parent course line's list.
            Destroy(_srcRT.gameObject);
            _src.parentCourseLine.sources.Remove(_src);
            haveChanged = true;
            myCourseUpdateLayout.Refresh(true);
        }

        public void Save()
        {
        }

        /// <summary>
        /// 保存课程文件 path默认是空，以便主动调用“保存课程”按钮时，核查是否已经是存在了课程路径，方便直接保存
        /// </summary>
        /// <param name="path">保存课程内容的xml路径“/课程名.course”</param>
        public void SaveCourse(string path = "" , Action _actionAfterSaving = null)
        {
            // Both branches only log when no course is open. An empty path saves to
            // curCourseFullPath when it is set and otherwise asks for a path. A given path is
            // saved to directly. _actionAfterSaving is handed to CourseEditingUtility.SaveXML.
            Debug.Log("curCourse.tags " + (curCourse != null ? curCourse.tags : ""));
            if (path == "")
            {
                if (curCourseXDoc == null)
                {
                    Debug.Log("没有正在编辑的课程");
                    return;
                }
                if (curCourseFullPath != "")
                {
                    // UpdateCoursesXDoc must run before SaveXML, because edits live only in
                    // curCourse until it does.
                    UpdateCoursesXDoc();
                    CourseEditingUtility.SaveXML(curCourseXDoc, curCourseFullPath,_actionAfterSaving);
                }
                else
                {
                    // The document is brought up to date only after a path is chosen. Cancelling
                    // leaves both the XML and haveChanged untouched.
                    FileBrowser.ShowSaveDialog((_url) =>
                    {
                        UpdateCoursesXDoc();
                        CourseEditingUtility.SaveXML(curCourseXDoc, _url, _actionAfterSaving);
                    }, null, false, Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    "Save", "Save");
                }
            }
            else
            {
                if (curCourseXDoc == null)
                {
                    Debug.Log("没有正在编辑的课程");
                    return;
                }
                UpdateCoursesXDoc();
                CourseEditingUtility.SaveXML(curCourseXDoc, path, _actionAfterSaving);
            }
        }

        /// <summary>
        /// 依照应用的课程实例curCourse的内容，更新关联课程xml，准备做保存操作
        /// </summary>
        private void UpdateCoursesXDoc()
        {
            // haveChanged is cleared before writing. The document is then rebuilt from curCourse
            // rather than patched.
            haveChanged = false;
            root.Attributes["name"].Value = curCourse.name;
            root.SelectSingleNode("intro").InnerText = curCourse.intro;//保存课程简要信息,用于展示
            XmlNode tagsNode = root.SelectSingleNode("tags");
            // RemoveAll drops every old tag. Tags are recreated from the joined string, so "a|b"
            // becomes two tag elements holding "a" and "b".
            tagsNode.RemoveAll();
            var tags = curCourse.tags.Split('|', StringSplitOptions.None);
            for (int i = 0, length = tags.Length; i < length; i++)
            {
                var e = curCourseXDoc.CreateElement("tag");
                e.InnerText = tags[i];
                tagsNode.AppendChild(e);
            }
            //写入章节目录
            var contentXN = curCourseXDoc.SelectSingleNode("course/content");
            // Chapters and course lines are rewritten in list order. The order set with the move
            // buttons therefore becomes the file order, and removed items disappear.
            contentXN.RemoveAll();
            for (int i = 0, len = curCourse.chapters.Count; i < len; i++)
            {
                contentXN.AppendChild(curCourse.chapters[i].GetXmlNode());
            }
            //写入课程线
            var courseLinesXN = curCourseXDoc.SelectSingleNode("course/courseLines");
            courseLinesXN.RemoveAll();
            for (int i = 0, len = curCourse.courseLines.Count; i < len; i++)
            {
                courseLinesXN.AppendChild(curCourse.courseLines[i].GetXmlNode(true));
            }
        }

        /// <summary>
        /// 通过对给定路径的课程。检测是否有同目录的Srcs文件夹，若有则读取其中资源，并打包。
        /// </summary>
        /// <param name="_coursePath"></param>
        private void ExportCoursePackage(string _coursePath)
        {
            // Saving first puts the latest edits into both the file on disk and curCourseXDoc
            // before packing.
            SaveCourse(curCourseFullPath);
            
            if (usingSrcLib)
            {
                // The package path is derived from the course path and the platform picked in the
                // switcher.
                string cpkPath = CourseEditingUtility.GetPackageName(_coursePath, platformSwitcher.curPlatformType);
                // Library export needs both the course file and the library root folder to exist.
                if (File.Exists(_coursePath) && Directory.Exists(srcRootFolderPath))
                {
                    if (File.Exists(cpkPath))
                    {
                        // The existing package is deleted only after the user confirms, inside the
                        // worker thread and before the new export.
                        MsgWinManager.Instance.ShowMsg("该路径下已存在同名包，是否覆盖？", "确定", delegate
                        {
                            // Library export runs on a worker thread. It packs a copy of
                            // curCourseXDoc taken here, as the UI keeps changing the document, and
                            // the folder is opened on the main thread once the thread has ended.
                            XmlDocument exportXDoc = (XmlDocument)curCourseXDoc.Clone();
                            var excuteThread = new Thread(() =>
                            {
                                File.Delete(cpkPath);
                                CourseEditingUtility.ExportCourseFromLib(_coursePath, srcRootFolderPath, exportXDoc, platformSwitcher.curPlatformType,
                                    platformSwitcher.prefix, platformSwitcher.iconPath);
                            });
                            excuteThread.Start();
                            StartCoroutine(OpenFolderAfter(excuteThread, cpkPath));
                        });
                    }
                    else
                    {
                        // Without an existing package, the same threaded export runs at once,
                        // again on a copy of the document.
                        XmlDocument exportXDoc = (XmlDocument)curCourseXDoc.Clone();
                        var excuteThread = new Thread(() =>
                        {
                            CourseEditingUtility.ExportCourseFromLib(_coursePath, srcRootFolderPath,
                                                                        exportXDoc, platformSwitcher.curPlatformType,
                                platformSwitcher.prefix,
                                    platformSwitcher.iconPath);
                        });
                        excuteThread.Start();
                        StartCoroutine(OpenFolderAfter(excuteThread, cpkPath));
                    }
                }
                else
                {
                    MsgWinManager.Instance.ShowMsg("课程文件或课程资源文件夹不存在");
                }
            }
            else
            {
                // Without the library, the Srcs folder beside the course file must exist instead.
                string cpkPath = CourseEditingUtility.GetPackageName(_coursePath, platformSwitcher.curPlatformType);
            var srcFolderPath = _coursePath.Replace(".course", "Srcs");

            if (File.Exists(_coursePath) && Directory.Exists(srcFolderPath))
            {

                if (File.Exists(cpkPath))
                {
                        // On confirming, the old package is deleted and the export runs
                        // synchronously on the main thread, so the folder can be opened straight
                        // after.
                        MsgWinManager.Instance.ShowMsg("该路径下已存在同名包，是否覆盖？", "确定",
                        delegate
                        {
                            File.Delete(cpkPath);
                            CourseEditingUtility.ExportCourse(_coursePath, curCourseXDoc, platformSwitcher.curPlatformType, platformSwitcher.prefix, 
                                platformSwitcher.iconPath);
                            Application.OpenURL(Path.GetDirectoryName(cpkPath));
                        });
                }
                else
                {
                        // No old package: the export and the folder opening run at once on the
                        // main thread.
                        CourseEditingUtility.ExportCourse(_coursePath, curCourseXDoc, platformSwitcher.curPlatformType, platformSwitcher.prefix,
                        platformSwitcher.iconPath);
                        Application.OpenURL(Path.GetDirectoryName(cpkPath));
                    }
            }
            else
            {
                MsgWinManager.Instance.ShowMsg("课程文件或课程资源文件夹不存在");
            }
            }

        }

        /// <summary>
        /// Opens the package's folder on the main thread, the only one the engine takes calls
        /// from, once the library export thread has ended.
        /// </summary>
        private IEnumerator OpenFolderAfter(Thread _exportThread, string cpkPath)
        {
            // Checks once per frame until the worker thread has ended.
            while (_exportThread.IsAlive)
            {
                yield return null;
            }
            // Opens the folder that holds the package by passing its directory path to OpenURL.
            Application.OpenURL(Path.GetDirectoryName(cpkPath));
        }

        /// <summary>
        /// 按照列表结构，创建课程线；
        /// </summary>
        private void CreateCourseLine()
        {
            // New course lines start with an empty id and url and with placeholder name and intro
            // texts.
            TFEditableCourseLine courseLine = new TFEditableCourseLine("", 
                "未命名课程线", "请输入课程线简介", "", curCourse);
            AddCourseLineItemToUIList(courseLine, courseLinePaContent);

            myCourseLineUpdateLayout.Refresh(true);
        }

        private void AddCourseLineItemToUIList(TFEditableCourseLine _courseLine, RectTransform _courseLinePaContent)
        {
            // Course-line row layout: child 0 is Title, and later children are source rows built
            // on first expand or on add.
            RectTransform rtT = Instantiate(courseLineItemPrefab, _courseLinePaContent);
            rtT.Find("Title/id").GetComponent<Text>().text = _courseLine.id;

            InputField nameIF = (rtT.Find("Title/name")).GetComponent<InputField>();
            nameIF.text = _courseLine.name;
            // Reads nameIF.text, which holds the same value as str when the event fires.
            nameIF.onValueChanged.AddListener((str) => { _courseLine.name = nameIF.text; haveChanged = true; });

            InputField introIF = (rtT.Find("Title/intro")).GetComponent<InputField>();
            introIF.text = _courseLine.intro;
            introIF.onValueChanged.AddListener((_intro) => { _courseLine.intro = _intro; haveChanged = true; });

            //“课程线”面板中的关闭按钮功能完善
            (rtT.Find("Title/CloseBtn")).GetComponent<Button>().onClick.AddListener(() => { RemoveCourseLine(_courseLine, rtT); });

            //“课程线”面板下的视图折叠、展开按钮 的功能完善
            (rtT.Find("Title/Icon")).GetComponent<Button>().onClick.AddListener(() =>
            {
                // Same build-then-toggle logic as the subject row, using the course-line layout.
                if (rtT.childCount > 1)
                {
                    var b = rtT.GetChild(1).gameObject.activeInHierarchy;
                    for (int j = 1, len3 = rtT.childCount; j < len3; j++)
                    {
                        rtT.GetChild(j).gameObject.SetActive(!b);
                    }

                    myCourseLineUpdateLayout.Refresh(false);
                }
                else
                {
                    Debug.Log($"_sub .sources .Count : {_courseLine.sources.Count}");
                    for (int j = 0, len3 = _courseLine.sources.Count; j < len3; j++)
                    {
                        AddSrcItemToCourseLine(_courseLine.sources[j], rtT);
                    }

                    myCourseLineUpdateLayout.Refresh(true);
                }
            });

            //资源文件弹窗
            (rtT.Find("Title/AddSrc")).GetComponentInChildren<Button>().onClick.AddListener(delegate
            {
                FileBrowser.SetFilters(true, "");
                FileBrowser.ShowLoadDialog((str) =>
                {
                    // New single sources are added through AddSrc; the dialog starts at the
                    // library root.
                    AddSrc(str, _courseLine, rtT);
                }, null, false,
                   srcRootFolderPath,
                   "Load", "Select");
            });

            //加载课程线中文件夹内资源按钮
            (rtT.Find("Title/ImportBtn")).GetComponent<Button>().onClick.AddListener(delegate
            {
                Debug.Log("批量指定文件夹内资源加入主题资源列表");
                // Folder pick: files and subfolders directly inside become sources of this course
                // line.
                FileBrowser.ShowLoadDialog((_url) => { WriteFolderSrcToCourseLine(_url, _courseLine, rtT); }, null, true, null, "Load", "Select");
            });

            (rtT.Find("Title/UpBtn")).GetComponent<Button>().onClick.AddListener(delegate
            {
                // The list swap goes through CourseEditingUtility, and then the row moves one
                // place. (0, 1) leaves the add button, as last child, out of the down limit.
                CourseEditingUtility.ReverseItemWithPreOne(_courseLine, _courseLine.parentCourse.courseLines);
                rtT.SetSiblingIndex(rtT.GetSiblingIndex() - 1);
                UpdateUpDownBtnsListInterable(courseLinePaContent, 0, 1);
            });

            (rtT.Find("Title/DownBtn")).GetComponent<Button>().onClick.AddListener(delegate
            {
                CourseEditingUtility.ReverseItemWithNextOne(_courseLine, _courseLine.parentCourse.courseLines);
                rtT.SetSiblingIndex(rtT.GetSiblingIndex() + 1);
                UpdateUpDownBtnsListInterable(courseLinePaContent, 0, 1);
            });

            // Keeps the add button below the new row.
            courseLineAddButtonRT?.SetAsLastSibling();
            UpdateUpDownBtnsListInterable(courseLinePaContent, 0, 1);
            myCourseLineUpdateLayout.Refresh(true);
        }

        private void AddSrc(string path, TFEditableCourseLine _parentCourseline, RectTransform srcParentRT)
        {
            // Builds the loaded items' rows first, as CreateSubject does.
            if (srcParentRT.childCount == 1)
            {
                srcParentRT.Find("Title/Icon").GetComponent<Button>().onClick.Invoke();
            }
            // Single sources added to a course line get sys true, unlike those added to a subject
            // through AddSrcToSubject.
            TFEditableSource src = new TFEditableSource("",
                Path.GetFileNameWithoutExtension(path),
                CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, new FileInfo(path)),
                "", true, _parentCourseline);
            AddSrcItemToCourseLine(src, srcParentRT);

            myCourseLineUpdateLayout.Refresh(true);
        }

        private void AddSrcItemToCourseLine(TFEditableSource _src, RectTransform _srcPaContent)
        {
            // Same row prefab as subject sources. The score toggle is not wired here, and moves go
            // through CourseEditingUtility on the course line's list.
            RectTransform srcRT = Instantiate(srcItemPrefab, _srcPaContent);

            srcRT.Find("Title/id").GetComponent<Text>().text = _src.id;
            InputField nameIF = srcRT.Find("Title/name").GetComponent<InputField>();
            nameIF.text = _src.name;
            nameIF.onValueChanged.AddListener((str) => { _src.name = str; haveChanged = true; });

            InputField urlIF = srcRT.Find("Title/urlInputField").GetComponent<InputField>();
            urlIF.text = _src.url;

            Button urlButton = srcRT.Find("Title/urlReset").GetComponent<Button>();
            urlButton.onClick.AddListener(delegate
            {
                FileBrowser.SetFilters(true, "");
                FileBrowser.ShowLoadDialog((str) =>
                {
                    // Unlike the subject version, the id stays as it is after a new url is picked.
                    SetSrcUrl(str, _src, srcRT);
                }, null, false,
                   srcRootFolderPath + "/" + _src.url,
                   "Load", "Select");
            });
            InputField paraIF = srcRT.Find("Title/para").GetComponent<InputField>();
            paraIF.text = _src.para;
            paraIF.onValueChanged.AddListener((str) => { _src.para = str; haveChanged = true; });
            Button srcCloseBtn = srcRT.Find("Title/CloseBtn").GetComponent<Button>();
            //某些系统级别的资源不能删除！
            if (CourseEditingUtility.CanDelete(_src))
            {
                srcCloseBtn.interactable = true;
                srcCloseBtn.onClick.AddListener(delegate { RemoveSrcFromCourseLine(_src, srcRT); });
            }
            else
            {
                srcCloseBtn.interactable = false;
            }
            (srcRT.Find("Title/UpBtn")).GetComponent<Button>().onClick.AddListener(delegate
            {
                // List swap and then row move. (1, 0) because child 0 of the course-line row is
                // its Title.
                CourseEditingUtility.ReverseItemWithPreOne(_src, _src.parentCourseLine.sources);
                srcRT.SetSiblingIndex(srcRT.GetSiblingIndex() - 1);
                UpdateUpDownBtnsListInterable(_srcPaContent, 1);

            });

            (srcRT.Find("Title/DownBtn")).GetComponent<Button>().onClick.AddListener(delegate
            {
                CourseEditingUtility.ReverseItemWithNextOne(_src, _src.parentCourseLine.sources);
                srcRT.SetSiblingIndex(srcRT.GetSiblingIndex() + 1);
                UpdateUpDownBtnsListInterable(_srcPaContent, 1);
            });

            UpdateUpDownBtnsListInterable(_srcPaContent, 1);
        }

        private void RemoveCourseLine(TFEditableCourseLine courseLine, RectTransform rtT)
        {
            // Removes the row and drops the course line from its course's list.
            Destroy(rtT.gameObject);
            courseLine.parentCourse.courseLines.Remove(courseLine);
            haveChanged = true;
            myCourseLineUpdateLayout.Refresh(true);
        }

        /// <summary>
        /// 关闭课程，主要是清空所有课程文件的信息和输入项目里的文本
        /// </summary>
        private void CloseCourse()
        {
            // Clears only the document reference, the rows and the title fields. curCourse, root
            // and curCourseFullPath keep their values until the next create or load.
            curCourseXDoc = null;
            //删除章节目录里加载的所有显示内容
            // Destroy takes effect at the end of the frame; each row also leaves the list at once, so
            // that a file opened in this same frame counts only its own rows.
            for (int i = 0, len = chapterPaContent.childCount; i < len; i++)
            {
                Destroy(chapterPaContent.GetChild(0).gameObject);
                chapterPaContent.GetChild(0).SetParent(null);
            }
            //删除课程线目录里加载的所有显示内容
            for (int i = 0, len = courseLinePaContent.childCount; i < len; i++)
            {
                Destroy(courseLinePaContent.GetChild(0).gameObject);
                courseLinePaContent.GetChild(0).SetParent(null);
            }

            //重置title下的三个inputField
            InputField courseNameIF = transform.Find("CourseEditWin/Title/name").GetComponent<InputField>();
            // Clearing these fields fires whatever listeners they still hold, and those set
            // haveChanged; it is reset at the end for that reason.
            courseNameIF.text = "";
            InputField courseIntroIF = transform.Find("CourseEditWin/Title/intro").GetComponent<InputField>();
            courseIntroIF.text = "";
            courseIntroIF.onValueChanged.RemoveAllListeners();
            InputField tagsIF = transform.Find("CourseEditWin/Title/tags").GetComponent<InputField>();
            tagsIF.text = "";
            tagsIF.onValueChanged.RemoveAllListeners();

            haveChanged = false;
        }

        public void ExitEdittingCourse()
        {
            // Closing means CloseCourse, CloseWindow and deactivating this object's parent. With
            // unsaved edits, Save passes the close to SaveXML as the after-save action; Don't Save
            // closes at once. Without edits, a confirm dialog is shown first.
            if (haveChanged)
            {
                MsgWinManager.Instance.ShowMsg("是否保存并退出当前课程的编辑", "保存", "不保存",
                delegate {
                    SaveCourse(curCourseFullPath,delegate
                    {
                        CloseCourse();
                        CloseWindow();
                        transform.parent.gameObject.SetActive(false);
                    });

                }, delegate
                {
                    CloseCourse();
                    CloseWindow();
                    transform.parent.gameObject.SetActive(false);
                });
            }
            else
            {
                MsgWinManager.Instance.ShowMsg("是否退出课程编辑", "确定",
                delegate {
                    CloseCourse();
                    CloseWindow();
                    transform.parent.gameObject.SetActive(false);
                });
            }
        }

        void Update()
        {
        }

        internal void OpenWindow()
        {
            // The save button is usable only while the window is shown.
            myShowOrHideBehavior.Show();
            newCourseBtn.interactable = true;
            openCourseBtn.interactable = true;
            saveCourseBtn.interactable = true;
        }

        internal void CloseWindow()
        {
            // Hides the window and turns off save, leaving new and open available.
            myShowOrHideBehavior.Hide(true);

            newCourseBtn.interactable = true;
            openCourseBtn.interactable = true;
            saveCourseBtn.interactable = false;
        }

        /// <summary>
        /// 打开批量导入课程文件的弹窗
        /// </summary>
        public void OpenDialogForImportingCourseFromFolder()
        {
            // Needs an open course, since the scan adds chapters to curCourse.
            if (curCourseXDoc == null)
            {
                Debug.Log("当前没有已经打开的课程文档");
                return;
            }

            // Folder pick starting at the library root. The scan coroutine starts before the tip
            // is shown.
            FileBrowser.ShowLoadDialog((_url) =>
            {
                StartCoroutine(WriteFolderSrcToCourseContent(_url));//从指定文件夹内写入课程文件资源
                TipsWinManager.Instance.ShowTips("正在自动生成课程，请等待……");
            },
                null, true, srcRootFolderPath,
                "选择要打开的课程文件", "打开");
        }
        /// <summary>
        /// 写课程文件资源（写入课程实例中的chapters）
        /// </summary>
        /// <param name="_fullUrl">course对应资源目录</param>
        private IEnumerator WriteFolderSrcToCourseContent(string _fullUrl)
        {
            // The single yield lets one frame pass before the scan, so a tip shown before the
            // coroutine started can be drawn. The rest runs to its end within one frame.
            yield return 0;
            XmlNode ctNode = curCourseXDoc.SelectSingleNode("course/content");
            DirectoryInfo folder = new DirectoryInfo(_fullUrl);//原始区的主路径       
            // Expected layout: picked folder, then chapter folders, then subject folders, then
            // source files or bundle folders. Files lying directly in the picked folder or in
            // chapter folders are not read.
            DirectoryInfo[] chapterDs = folder.GetDirectories();//原始区所以章的子文件夹

            for (int i = 0, len = chapterDs.Length; i < len; i++)
            {//章的个数
                // Chapters and subjects get empty ids and take their folder's name. Imported
                // chapters are added after the existing ones.
                TFEditableChapter chapter = new TFEditableChapter("",
                    chapterDs[i].Name,
                    "", curCourse
                    );
                DirectoryInfo[] subjectFolders = chapterDs[i].GetDirectories();//章中所有主题文件夹
                for (int j = 0, len2 = subjectFolders.Length; j < len2; j++)
                {//章中一个主题的文件夹

                    TFEditableSubject subject = new TFEditableSubject("",
                        subjectFolders[j].Name, "", chapter, null);
                    FileInfo[] files = subjectFolders[j].GetFiles();//章的子文件夹里的每个文件
                    for (int k = 0, len3 = files.Length; k < len3; k++)
                    {//章的子文件夹里的一个文件（主题）
                        // IsSrc is checked on both files and subfolders. A passing file becomes a
                        // source named by its file name without extension; a passing subfolder
                        // becomes a bundle source named by the folder.
                        if (CourseEditingUtility.IsSrc(files[k].FullName))
                        {//如果是asset文件
                            new TFEditableSource("",
                                Path.GetFileNameWithoutExtension(files[k].Name)
                                , CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, files[k]), "", true, subject);
                        }
                    }
                    DirectoryInfo[] bundleSubFolders = subjectFolders[j].GetDirectories();
                    for (int k = 0, len3 = bundleSubFolders.Length; k < len3; k++)
                    {//章的子文件夹 中一个子文件夹
                        if (CourseEditingUtility.IsSrc(bundleSubFolders[k].FullName))
                        {//如果是bundle文件
                            new TFEditableSource("",
                                bundleSubFolders[k].Name,
                                CourseEditingUtility.GetBundleSrcUrlByDirector(srcRootFolderPath, bundleSubFolders[k]), "", true, subject);
                        }
                    }
                }
                // The new chapter's subject rows are built lazily, as for loaded chapters.
                AddChapterItemToCourse(chapter, chapterPaContent, false);
            }
            myCourseUpdateLayout.Refresh(true);
            // Clears the waiting tip shown by the import button.
            TipsWinManager.Instance.CancelDyEllipsisTips();
        }
        /// <summary>
        /// 写课程中一个章的资源
        /// </summary>
        /// <param name="_fullUrl">外部资源文件夹路径</param>
        /// <param name="_parentChapter">课程实例中的章（需要写入src的那章）</param>
        /// <param name="_chapterRT">章在UI上的挂靠处</param>
        internal void WriteFolderSrcToChapter(string _fullUrl, TFEditableChapter _parentChapter, RectTransform _chapterRT)
        {
            // Builds the loaded items' rows first, as CreateSubject does.
            if (_chapterRT.childCount == 1)
            {
                _chapterRT.Find("Title/Icon").GetComponent<Button>().onClick.Invoke();
            }
            DirectoryInfo folder = new DirectoryInfo(_fullUrl);//原始区的主路径       
            // Each subfolder becomes one subject, named after it, with its sources found as in
            // WriteFolderSrcToCourseContent. Files directly in the picked folder are not read.
            DirectoryInfo[] subjectFolders = folder.GetDirectories();//章中所有主题的子文件夹

            for (int j = 0, len = subjectFolders.Length; j < len; j++)
            {//章中所有主题文件夹
                TFEditableSubject subject = new TFEditableSubject("",
                    subjectFolders[j].Name, "", _parentChapter, null);
                FileInfo[] files = subjectFolders[j].GetFiles();//章的子文件夹里的每个文件
                for (int k = 0, len3 = files.Length; k < len3; k++)
                {//章的子文件夹里的一个文件（主题）
                    if (CourseEditingUtility.IsSrc(files[k].FullName))
                    {//如果是asset文件
                        new TFEditableSource("",
                            Path.GetFileNameWithoutExtension(files[k].Name)
                            , CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, files[k]), "", true, subject);
                    }
                }
                DirectoryInfo[] bundleSubFolders = subjectFolders[j].GetDirectories();
                for (int k = 0, len3 = bundleSubFolders.Length; k < len3; k++)
                {//章的子文件夹 中一个子文件夹
                    if (CourseEditingUtility.IsSrc(bundleSubFolders[k].FullName))
                    {//如果是bundle文件
                        new TFEditableSource("",
                            bundleSubFolders[k].Name,
                            CourseEditingUtility.GetBundleSrcUrlByDirector(srcRootFolderPath, bundleSubFolders[k]), "", true, subject);
                    }
                }
                // Each new subject gets its row at once, which also refreshes the chapter layout.
                AddSubjectItemToChapter(subject, _chapterRT);
            }
        }

        /// <summary>
        /// 写课程中的一个主题的资源
        /// </summary>
        /// <param name="_fullUrl">外部资源文件夹路径</param>
        /// <param name="_targetSub">课程实例中的主题-资源目录的挂靠（资源将被挂靠到的那个主题）</param>
        /// <param name="_subjectRT">主题在UI上的挂靠处ui</param>
        internal void WriteFolderSrcToSubject(string _fullUrl, TFEditableSubject _targetSub, RectTransform _subjectRT)
        {
            // Builds the loaded items' rows first, as CreateSubject does.
            if (_subjectRT.childCount == 1)
            {
                _subjectRT.Find("Title/Icon").GetComponent<Button>().onClick.Invoke();
            }
            DirectoryInfo folder = new DirectoryInfo(_fullUrl);//subJDire
            // Files and subfolders directly in the picked folder that pass IsSrc become sources of
            // this subject, each with its row added at once.
            FileInfo[] files = folder.GetFiles();//主题的子文件夹里的每个文件
            for (int k = 0, len3 = files.Length; k < len3; k++)
            {//章的子文件夹里的一个文件（主题）
                if (CourseEditingUtility.IsSrc(files[k].FullName))
                {//如果是asset文件
                    TFEditableSource source = new TFEditableSource("",
                        Path.GetFileNameWithoutExtension(files[k].Name),
                        CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, files[k]),
                        "", true, _targetSub);
                    AddSrcItemToSubject(source, _subjectRT);
                }
            }
            DirectoryInfo[] bundleSubFolders = folder.GetDirectories();
            for (int k = 0, len3 = bundleSubFolders.Length; k < len3; k++)
            {//章的子文件夹 中一个子文件夹
                if (CourseEditingUtility.IsSrc(bundleSubFolders[k].FullName))
                {//如果是bundle文件
                    TFEditableSource source = new TFEditableSource("",
                        bundleSubFolders[k].Name,
                        CourseEditingUtility.GetBundleSrcUrlByDirector(srcRootFolderPath, bundleSubFolders[k]),
                        "", true, _targetSub);
                    AddSrcItemToSubject(source, _subjectRT);
                }
            }
            myCourseUpdateLayout.Refresh(true);
        }

        /// <summary>
        /// 写课程中的一个课程线的资源
        /// </summary>
        /// <param name="_fullUrl">外部资源文件夹路径</param>
        /// <param name="_targetCourseLine">课程实例中的课程线-资源目录的挂靠（资源将被挂靠到的那个课程线）</param>
        /// <param name="_courseLineRT">课程线在UI上的挂靠处ui</param>
        internal void WriteFolderSrcToCourseLine(string _fullUrl, TFEditableCourseLine _targetCourseLine, RectTransform _courseLineRT)
        {
            // Builds the loaded items' rows first, as CreateSubject does.
            if (_courseLineRT.childCount == 1)
            {
                _courseLineRT.Find("Title/Icon").GetComponent<Button>().onClick.Invoke();
            }
            DirectoryInfo folder = new DirectoryInfo(_fullUrl);//subJDire
            // Same scan as WriteFolderSrcToSubject, but the sources go to the course line and use
            // course-line rows.
            FileInfo[] files = folder.GetFiles();//主题的子文件夹里的每个文件
            for (int k = 0, len3 = files.Length; k < len3; k++)
            {//章的子文件夹里的一个文件（主题中每一个元素）
                if (CourseEditingUtility.IsSrc(files[k].FullName))
                {//如果是asset文件
                    TFEditableSource source = new TFEditableSource("",
                        Path.GetFileNameWithoutExtension(files[k].Name),
                        CourseEditingUtility.GetGeneralSrcUrlByFile(srcRootFolderPath, files[k]), "", true, _targetCourseLine);
                    AddSrcItemToCourseLine(source, _courseLineRT);
                }
            }
            DirectoryInfo[] bundleSubFolders = folder.GetDirectories();
            for (int k = 0, len3 = bundleSubFolders.Length; k < len3; k++)
            {//章的子文件夹 中一个子文件夹
                if (CourseEditingUtility.IsSrc(bundleSubFolders[k].FullName))
                {//如果是bundle文件
                    TFEditableSource source = new TFEditableSource("",
                        bundleSubFolders[k].Name,
                        CourseEditingUtility.GetBundleSrcUrlByDirector(srcRootFolderPath, bundleSubFolders[k]),
                         "", true, _targetCourseLine);
                    AddSrcItemToCourseLine(source, _courseLineRT);
                }
            }
            //ui显示刷新
            myCourseLineUpdateLayout.Refresh(true);
        }

        private void MoveUpChapter(TFEditableChapter willMoveChapter)
        {
            // Swaps the chapter with the one before it by reversing a two-item range. [A, B, C]
            // moving C (i = 2) runs Reverse(1, 2) and gives [A, C, B]. For the first item it only
            // logs.
            for (int i = 0, len = curCourse.chapters.Count; i < len; i++)
            {
                if (curCourse.chapters[i] == willMoveChapter)
                {
                    if (i > 0)
                    {
                        curCourse.chapters.Reverse(i - 1, 2);
                    }
                    else
                    {
                        Debug.Log("不能在向上移动了");
                    }
                    break;
                }
            }
        }

        private void MoveDownChapter(TFEditableChapter willMoveChapter)
        {
            // [A, B, C] moving A (i = 0) runs Reverse(0, 2) and gives [B, A, C]. For the last item
            // it only logs.
            for (int i = 0, len = curCourse.chapters.Count; i < len; i++)
            {
                if (curCourse.chapters[i] == willMoveChapter)
                {
                    if (i < len - 1)
                    {
                        curCourse.chapters.Reverse(i, 2);
                    }
                    else
                    {
                        Debug.Log("不能在向下移动了");
                    }
                    break;
                }
            }
        }

        private void MoveUpSubject(TFEditableSubject willMoveSubject)
        {
            // Same swap as MoveUpChapter, on the parent chapter's subject list.
            var subs = willMoveSubject.parentChapter.subjects;
            for (int i = 0, len = subs.Count; i < len; i++)
            {
                if (subs[i] == willMoveSubject)
                {
                    if (i > 0)
                    {
                        subs.Reverse(i - 1, 2);
                    }
                    else
                    {
                        Debug.Log("不能在向上移动了");
                    }
                    break;
                }
            }
        }

        private void MoveDownSubject(TFEditableSubject willMoveSubject)
        {
            // Same swap as MoveDownChapter, on the parent chapter's subject list.
            var subs = willMoveSubject.parentChapter.subjects;
            for (int i = 0, len = subs.Count; i < len; i++)
            {
                if (subs[i] == willMoveSubject)
                {
                    if (i < len - 1)
                    {
                        subs.Reverse(i, 2);
                    }
                    else
                    {
                        Debug.Log("不能在向下移动了");
                    }
                    break;
                }
            }
        }

        private void MoveUpSource(TFEditableSource willMoveSource)
        {
            // Same swap on the parent subject's source list. Course-line sources move through
            // CourseEditingUtility instead.
            var sources = willMoveSource.parentSubject.sources;
            for (int i = 0, len = sources.Count; i < len; i++)
            {
                if (sources[i] == willMoveSource)
                {
                    if (i > 0)
                    {
                        sources.Reverse(i - 1, 2);
                    }
                    else
                    {
                        Debug.Log("不能在向上移动了");
                    }
                    break;
                }
            }
        }

        private void MoveDownSource(TFEditableSource willMoveSource)
        {
            // Down-swap on the parent subject's source list, as in MoveDownChapter.
            var sources = willMoveSource.parentSubject.sources;
            for (int i = 0, len = sources.Count; i < len; i++)
            {
                if (sources[i] == willMoveSource)
                {
                    if (i < len - 1)
                    {
                        sources.Reverse(i, 2);
                    }
                    else
                    {
                        Debug.Log("不能在向上移动了");
                    }
                    break;
                }
            }
        }

        #region 升降数组编号的方法
        /// <summary>
        /// Turns each row's up and down buttons on or off from its sibling index, so the end rows
        /// can't move past the list's edges. Rows without a "Title/UpBtn" child, such as the add
        /// buttons, are skipped but still count in the length. For a chapter list called with (0,
        /// 1) and holding 3 chapters plus the add button, len is 4. Row 0 gets up off and down on.
        /// Row 1 gets both on. Row 2 gets up on and down off, because 2 &lt; 4 - 1 - 1 is false.
        /// Every call also marks the course as changed.
        /// </summary>
        private void UpdateUpDownBtnsListInterable(Transform _parentTran, int excludeCntAtStart = 1, int excludeCntAtLast = 0)
        {
            int len = _parentTran.childCount;
            for (int s = 0; s < len; s++)
            {
                // Skips rows that lack Title/UpBtn. A row that has UpBtn must also have
                // Title/DownBtn.
                if (_parentTran.GetChild(s).Find("Title/UpBtn") != null)
                {
                    _parentTran.GetChild(s).Find("Title/UpBtn").GetComponent<Button>().interactable = (s > excludeCntAtStart);
                    _parentTran.GetChild(s).Find("Title/DownBtn").GetComponent<Button>().interactable = (s < len - 1 - excludeCntAtLast);
                }
            }

            haveChanged = true;
        }
        #endregion
        #endregion
        #endregion

        public void UpdateSettingWindow()
        {
            // Only refreshes the path label. It is called after a new library folder is picked.
            srcRootPathtext.text = srcRootFolderPath;
        }
    }
}
