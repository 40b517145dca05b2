/*
 * Edits a paper kept as an XML document whose Root element holds Page elements, each with a
 * question child, select children for the options, and tip and correctAnswer attributes. Files
 * come from SimpleFileBrowser dialogs. One page at a time is copied into the input fields and
 * option rows, and only SaveQZX copies the fields back into the XML and writes the whole file.
 * curQuizNum indexes the page shown, willInsertNum is the position of a page being composed (-1
 * when none), and haveChanged, set by every edit listener, makes each action that leaves the page
 * first offer save or discard.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;

public class QuizEditor : MonoBehaviour
{
    //试题当前的路径
    private string qzxPath;

    //试题文件文档
    private XmlDocument quizDoc;

    //Q7试题文档的根节点：实际保存数据的节点
    private XmlElement quizXDocRootEle;

    //正在编辑的试题是否与保存的内容一致
    private bool haveChanged = false;

    //试题表述的父节点
    public RectTransform quizBodyRectTran;

    //保存试题
    public Button saveQuizBtn;

    //新建试题
    public Button newQuizBtn;

    //删除试题
    public Button deleteBtn;

    //前一题试题
    public Button preQuizBtn;

    //下一题试题
    public Button nextQuizBtn;

    //试题页码
    public Text pageText;

    //试题名编辑器
    public InputField titleIF;

    //解析的编辑器
    public InputField analyseIF;

    //试题更新回UI后刷新内容布局
    public UpdateLayout contentUpdateLayout;

    //选择项的父节点
    public RectTransform optionsParent;

    //选择项的预制体
    public RectTransform optionRTPrefab;

    //添加选择项的按钮
    public Button addOptionBtn;

    //当前正在编辑/浏览的节点
    private int curQuizNum = -1;

    //当前插入的节点
    private int willInsertNum = -1;
    
    // Start is called before the first frame update
    void Start()
    {
        // With no paper yet the root is null and willInsertNum is -1, so this shows "0 / 0" and
        // disables navigation, delete and new-page buttons.
        UpdateBtnStatus();

        // Only user edits should mark the page dirty; code that fills these fields uses
        // SetTextWithoutNotify so this listener stays silent.
        titleIF.onValueChanged.AddListener((string b) =>
        {
            haveChanged = true;
        });
        
        analyseIF.onValueChanged.AddListener((string b) =>
        {
            haveChanged = true;
        });
    }

    private void Update()
    {
        // Polled every frame, so the save button enables as soon as any listener sets haveChanged.
        saveQuizBtn.interactable = haveChanged;
    }

    public void CreateQZX()
    {
        if (haveChanged)
        {
            // A save that fails its checks only shows a message and keeps haveChanged, so the edits
            // stay and the next action does not run.
            MsgWinManager.Instance.ShowMsg("是否保存当前试题", "保存", "不保存", () =>
            {
                SaveQZX();
                if (!haveChanged)
                {
                    NewQuizFile();
                }
            }, NewQuizFile);
        }
        else
        {
            NewQuizFile();
        }
    }

    private void NewQuizFile()
    {
        FileBrowser.SetFilters(true, ".qzx");
        FileBrowser.SetDefaultFilter(".qzx");
        // Everything in this lambda runs later, with the chosen path, not when the dialog opens.
        FileBrowser.ShowSaveDialog(_path =>
            {
                Debug.Log(_path);
                qzxPath = _path;
                // Only an in-memory document is built; nothing reaches _path until the first
                // successful SaveQZX.
                CreateQuizXDoc(_path);
                // With curQuizNum at -1, CreateQuizUI sets willInsertNum to 0, so the first page
                // is composed at position 0.
                curQuizNum = -1;
                quizBodyRectTran.gameObject.SetActive(true);
                CreateQuizUI();
            }, null, false, Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "新建试卷",
            "保存");
    }

    /// <summary>
    /// 开始编辑试题前调用
    /// </summary>
    /// <param name="path"></param>
    private void CreateQuizXDoc(string path)
    {
        quizDoc = new XmlDocument();

        var declaration = quizDoc.CreateXmlDeclaration("1.0", "utf-8", null);
        // A new document has no DocumentElement, so the reference node is null and the declaration
        // is appended; Root is appended after it, keeping the declaration first.
        quizDoc.InsertBefore(declaration, quizDoc.DocumentElement);

        // LoadQuizXDoc looks the root up by this same name, so the two must agree.
        quizXDocRootEle = quizDoc.CreateElement("Root");

        quizDoc.AppendChild(quizXDocRootEle);
    }


    public void OpenQZX()
    {
        if (haveChanged)
        {
            MsgWinManager.Instance.ShowMsg("是否保存当前试题", "保存", "不保存", () =>
            {
                SaveQZX();
                if (!haveChanged)
                {
                    OpenQuizFile();
                }
            }, OpenQuizFile);
        }
        else
        {
            OpenQuizFile();
        }
    }

    /// <summary>
    /// 选择要打开的试卷
    /// </summary>
    private void OpenQuizFile()
    {
        FileBrowser.SetFilters(false, ".qzx");
        FileBrowser.SetDefaultFilter(".qzx");
        FileBrowser.ShowLoadDialog(_path =>
            {
                // qzxPath is assigned only after loading, so a load that throws leaves it pointing
                // at the paper already open.
                LoadQuizXDoc(_path);
                qzxPath = _path;
                quizBodyRectTran.gameObject.SetActive(true);
                // ShowQuiz(0) shows the first page and clears haveChanged, or empties the editor
                // if the paper has no pages.
                ShowQuiz(0);
            }, null, false, Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "打开试卷",
            "确定");
    }

    /// <summary>
    /// 载入试卷
    /// </summary>
    /// <param name="path"></param>
    private void LoadQuizXDoc(string path)
    {
        // Loaded into its own document first, so a file that fails to load (and throws) leaves the
        // open paper as it was.
        XmlDocument doc = new XmlDocument();
        doc.Load(path);
        quizDoc = doc;

        // If the document element is not named Root the cast yields null, and later methods treat
        // that as having no paper.
        quizXDocRootEle = quizDoc.SelectSingleNode("Root") as XmlElement;
    }

    /// <summary>
    /// 根据编辑器新建试题并保存到XML中
    /// </summary>
    private void NewQuizXMLNode()
    {
        // Does nothing unless a new page is pending.
        if (willInsertNum != -1)
        {
            XmlElement pageEle = quizDoc.CreateElement("Page");
            // The id is the position the page takes; pages after it keep the ids they were saved with.
            pageEle.SetAttribute("id", willInsertNum.ToString());
            pageEle.SetAttribute("tip", analyseIF.text);

            //试题题干
            XmlElement title = quizDoc.CreateElement("question");
            title.InnerText = titleIF.text;
            pageEle.AppendChild(title);

            //选择项
            string correctOptionstr = "";
            // Option rows sit between two leading children and the add button, which AddOption
            // keeps last. With four rows childCount is 7 and i runs 2 to 5.
            for (int i = 2; i < optionsParent.childCount - 1; i++)
            {
                Transform t = optionsParent.GetChild(i);
                //选择项
                XmlElement op = quizDoc.CreateElement("select");
                // Row i gets the name of Option value i-2, so the first row takes Option 0, the
                // second Option 1, and so on.
                op.SetAttribute("label", ((Option) (i - 2)).ToString());
                op.InnerText = t.GetComponentInChildren<InputField>().text;
                pageEle.AppendChild(op);

                if (t.GetComponentInChildren<Toggle>().isOn)
                {
                    // Labels of checked rows are joined with no separator; ShowQuiz later tests
                    // each label with Contains.
                    correctOptionstr += ((Option) (i - 2)).ToString();
                }
            }

            pageEle.SetAttribute("correctAnswer", correctOptionstr);

            // The page goes right after the one shown, matching willInsertNum = curQuizNum + 1; a
            // null reference node makes InsertAfter place it first.
            quizXDocRootEle.InsertAfter(pageEle, quizXDocRootEle.ChildNodes[curQuizNum]);
        }
    }

    /// <summary>
    /// 根据编辑器试题更新XML中的试题
    /// </summary>
    private void UpdateCurQuizXMLNode()
    {
        if (quizXDocRootEle == null)
        {

            TipsWinManager.Instance.ShowTips("没有待修改的试卷");
            return;
        }

        // An index out of range changes nothing here, yet SaveQZX still writes the file and
        // reports it saved.
        if (curQuizNum >= 0 &&
            curQuizNum < quizXDocRootEle.ChildNodes.Count) //只是修改XML中的节点，创建新节点时调用 NewQuizXMLNode();
        {
            XmlElement pageEle = quizXDocRootEle.ChildNodes[curQuizNum] as XmlElement;
            // The id is rewritten to the page's current position.
            pageEle.SetAttribute("id", curQuizNum.ToString());
            pageEle.SetAttribute("tip", analyseIF.text);

            //question
            pageEle.SelectSingleNode("question").InnerText = titleIF.text;

            //选择项
            XmlNodeList nodeList = pageEle.SelectNodes("select");
            foreach (XmlNode n in nodeList)
            {
                pageEle.RemoveChild(n);
            }

            string correctOptionstr = "";

            // The old select elements are replaced wholesale, so removed rows disappear and labels
            // are reassigned in row order.
            for (int i = 2; i < optionsParent.childCount - 1; i++)
            {
                Transform t = optionsParent.GetChild(i);
                //选择项
                XmlElement op = quizDoc.CreateElement("select");
                op.SetAttribute("label", ((Option) (i - 2)).ToString());
                op.InnerText = t.GetComponentInChildren<InputField>().text;
                pageEle.AppendChild(op);

                if (t.GetComponentInChildren<Toggle>().isOn)
                {
                    correctOptionstr += ((Option) (i - 2)).ToString();
                }
            }

            pageEle.SetAttribute("correctAnswer", correctOptionstr);
        }
    }

    /// <summary>
    /// 添加新试题
    /// </summary>
    public void CreateQuiz()
    {
        if (haveChanged)
        {
            // A failed save keeps haveChanged true, so no new page is composed and the edits stay.
            MsgWinManager.Instance.ShowMsg("是否保存当前试题", "保存", "不保存", () =>
            {
                SaveQZX();
                if (!haveChanged)
                {
                    CreateQuizUI();
                }
            }, () =>
            {
                CreateQuizUI();
            });
        }
        else
        {
            CreateQuizUI();
        }
    }

    /// <summary>
    /// 删除当前显示（编辑）的试题
    /// </summary>
    public void DeleteQuiz()
    {
        // With no pending page, delete removes the shown page after confirmation and writes the
        // file at once, without SaveQZX's checks.
        if (willInsertNum == -1)
        {
            MsgWinManager.Instance.ShowMsg("确定删除当前题目吗？【不可撤销】", "确定", () =>
            {
                quizXDocRootEle.RemoveChild(quizXDocRootEle.ChildNodes[curQuizNum]);
                SaveXML(quizDoc, qzxPath);
                haveChanged = false;
                // ShowQuiz clamps the same index, so deleting index 2 of 3 shows the new last page
                // (index 1), and deleting the only page empties the editor.
                ShowQuiz(curQuizNum);
            });
        }
        else
        {
            // While composing, delete just abandons the new page: the page it was started from is
            // shown again and haveChanged is cleared.
            ShowQuiz(curQuizNum);
            willInsertNum = -1;
        }

        // Runs after willInsertNum is reset, since ShowQuiz refreshed the buttons while it was
        // still set.
        UpdateBtnStatus();
    }

    /// <summary>
    /// 加载编辑试题的UI
    /// </summary>
    private void CreateQuizUI()
    {
        // The new page goes after the shown one; from -1 it becomes 0.
        willInsertNum = curQuizNum + 1;
        titleIF.SetTextWithoutNotify("");
        analyseIF.SetTextWithoutNotify("");
        // Destroy takes effect at the end of the frame, so childCount does not shrink during the
        // loop and every old row is reached.
        for (int i = 2; i < optionsParent.childCount - 1; i++)
        {
            Destroy(optionsParent.GetChild(i).gameObject);
        }

        // Every new page starts with four blank rows.
        for (int i = 0; i < 4; i++)
        {
            AddOption();
        }

        // Marks the page dirty even before typing, so leaving an unsaved new page still prompts.
        haveChanged = true;

        UpdateBtnStatus();
    }

    /// <summary>
    /// 根据试题动态创建选项
    /// </summary>
    public void AddOption()
    {
        RectTransform rt = Instantiate(optionRTPrefab, optionsParent);
        rt.GetComponent<Toggle>().onValueChanged.AddListener((bool b) => { haveChanged = true; });
        rt.GetComponentInChildren<InputField>().onValueChanged.AddListener((string b) => { haveChanged = true; });
        // Each row's remove button destroys only its own row.
        rt.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            haveChanged = true;
            Destroy(rt.gameObject);
        });

        // Keeps the add button last, which the 2 to childCount-2 row walks depend on.
        addOptionBtn.transform.SetAsLastSibling();

        // Adding a row counts as an edit; LoadOption leaves this out so loading a page keeps it
        // clean.
        haveChanged = true;
    }

    /// <summary>
    /// 根据保存的试题加载选项
    /// </summary>
    /// <returns></returns>
    public RectTransform LoadOption()
    {
        RectTransform rt = Instantiate(optionRTPrefab, optionsParent);
        rt.GetComponent<Toggle>().onValueChanged.AddListener((bool b) => { haveChanged = true; });
        rt.GetComponentInChildren<InputField>().onValueChanged.AddListener((string b) => { haveChanged = true; });
        rt.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            haveChanged = true;
            Destroy(rt.gameObject);
        });

        addOptionBtn.transform.SetAsLastSibling();

        // The row is returned so ShowQuiz can fill it without firing the dirty listeners.
        return rt;
    }

    /// <summary>
    /// 显示前一题（编辑器显示更改，编辑器）
    /// </summary>
    public void PreQuiz()
    {
        if (haveChanged)
        {
            // Edits to the page shown are saved, or dropped, before another page is shown.
            MsgWinManager.Instance.ShowMsg("是否保存当前试题", "保存", "不保存", () =>
            {
                SaveQZX();
                if (!haveChanged)
                {
                    PreQuiz();
                }
            }, () =>
            {
                // Clearing haveChanged lets the repeated call pass the check; the discarded text
                // stays only until ShowQuiz overwrites it.
                haveChanged = false;
                PreQuiz();
            });
            return;
        }

        // At index 0 this goes to -1, is set back to 0 below, and nothing new is shown.
        curQuizNum--;
        if (curQuizNum >= 0)
        {
            ShowQuiz(curQuizNum);
        }
        else
        {
            curQuizNum = 0;
        }

        UpdateBtnStatus();
    }

    /// <summary>
    /// 显示下一题（编辑器显示更改，编辑器）
    /// </summary>
    public void NextQuiz()
    {
        if (haveChanged)
        {
            // Edits to the page shown are saved, or dropped, before another page is shown.
            MsgWinManager.Instance.ShowMsg("是否保存当前试题", "保存", "不保存", () =>
            {
                SaveQZX();
                if (!haveChanged)
                {
                    NextQuiz();
                }
            }, () =>
            {
                haveChanged = false;
                NextQuiz();
            });
            return;
        }

        curQuizNum++;
        // At the last index the increment overshoots and is pulled back to Count - 1, so the page
        // stays.
        if (curQuizNum < quizXDocRootEle.ChildNodes.Count)
        {
            ShowQuiz(curQuizNum);
        }
        else
        {
            curQuizNum = quizXDocRootEle.ChildNodes.Count - 1;
        }

        UpdateBtnStatus();
    }

    /// <summary>
    /// 刷新按钮的状态（编辑器显示更改，编辑器）
    /// </summary>
    private void UpdateBtnStatus()
    {
        if (willInsertNum == - 1)
        {
            if (quizXDocRootEle != null)
            {
                // For example, index 0 of 3 pages shows "1 / 3", disables previous and enables
                // next.
                pageText.text = (curQuizNum + 1) + " / " + quizXDocRootEle.ChildNodes.Count;

                preQuizBtn.interactable = curQuizNum > 0;
                nextQuizBtn.interactable =
                    curQuizNum < quizXDocRootEle.ChildNodes.Count - 1;
            }
            else
            {
                pageText.text = "0 / 0";
                preQuizBtn.interactable = false;
                nextQuizBtn.interactable = false;
            }
        }
        else
        {
            // Brackets mark a pending page and count it. Inserting at index 2 into 3 pages shows
            // "【3】 / 【4】".
            pageText.text = "【" + (willInsertNum + 1) + "】 / 【" + (quizXDocRootEle.ChildNodes.Count + 1) + "】";
            preQuizBtn.interactable = false;
            nextQuizBtn.interactable = false;
        }

        // Delete stays enabled while composing, where it abandons the new page instead.
        deleteBtn.interactable = quizXDocRootEle != null && quizXDocRootEle.ChildNodes.Count > 0;
        newQuizBtn.interactable = quizXDocRootEle != null;
        saveQuizBtn.interactable = haveChanged;
    }

    /// <summary>
    /// 编辑器显示试题（编辑器显示更改，编辑器）
    /// </summary>
    /// <param name="num"></param>
    public void ShowQuiz(int num)
    {
        // What is shown next is what the file holds.
        haveChanged = false;
        if (quizXDocRootEle == null || quizXDocRootEle.ChildNodes.Count == 0)
        {
            TipsWinManager.Instance.ShowTips("没有题目可供显示", 3);
            curQuizNum = -1;
            // No page is left to show: the last one's texts and options go, and the buttons follow
            // the empty paper.
            titleIF.SetTextWithoutNotify("");
            analyseIF.SetTextWithoutNotify("");
            for (int i = 2; i < optionsParent.childCount - 1; i++)
            {
                Destroy(optionsParent.GetChild(i).gameObject);
            }
            UpdateBtnStatus();
            return;
        }

        // Clamping keeps the index valid; asking for 5 with 3 pages shows index 2.
        curQuizNum = Mathf.Clamp(num, 0, quizXDocRootEle.ChildNodes.Count - 1);

        XmlElement pageEle = quizXDocRootEle.ChildNodes[curQuizNum] as XmlElement;
        titleIF.SetTextWithoutNotify(pageEle.SelectSingleNode("question").InnerText);
        analyseIF.SetTextWithoutNotify(pageEle.GetAttribute("tip"));

        //清除原选项
        for (int i = 2; i < optionsParent.childCount - 1; i++)
        {
            Destroy(optionsParent.GetChild(i).gameObject);
        }

        string correctOptionstr = pageEle.GetAttribute("correctAnswer");
        XmlNodeList optionNodes = pageEle.SelectNodes("select");
        for (int i = 0, length = optionNodes.Count; i < length; i++)
        {
            // LoadOption is used instead of AddOption so building rows does not mark the page
            // changed.
            RectTransform optionRow = LoadOption();
            optionRow.GetComponentInChildren<InputField>().SetTextWithoutNotify(optionNodes[i].InnerText);
            // Row i is checked when correctAnswer contains the name of Option i, the same mapping
            // used when saving.
            optionRow.GetComponentInChildren<Toggle>().SetIsOnWithoutNotify(correctOptionstr.Contains(((Option) i).ToString()));
        }

        UpdateBtnStatus();
    }

    /// <summary>
    /// 判断试题是否有效
    /// </summary>
    /// <returns></returns>
    private bool CheckQuizRight()
    {
        // Checks run in order (title, analysis, a checked option, no empty option text), and the
        // first failure shows its tip and returns false.
        if (titleIF.text == "")
        {
            TipsWinManager.Instance.ShowTips("题目为空");
            return false;
        }

        if (analyseIF.text == "")
        {
            TipsWinManager.Instance.ShowTips("没有为题目填写解析");
            return false;
        }

        // With no option rows no toggle is on, so a page without options fails here.
        Toggle[] ts = optionsParent.GetComponentsInChildren<Toggle>();

        bool haveCorr = false;
        for (int i = 0, length = ts.Length; i < length; i++)
        {
            haveCorr = haveCorr || ts[i].isOn;
            if (haveCorr)
            {
                break;
            }
        }

        if (!haveCorr)
        {
            TipsWinManager.Instance.ShowTips("没有指定正确答案");
            return false;
        }

        InputField[] ips = optionsParent.GetComponentsInChildren<InputField>();

        bool allOptionsFilled = true;
        for (int i = 0, length = ips.Length; i < length; i++)
        {
            // Any empty option text fails the page.
            allOptionsFilled = allOptionsFilled && ips[i].text != "";
            if (!allOptionsFilled)
            {
                break;
            }
        }

        if (!allOptionsFilled)
        {
            TipsWinManager.Instance.ShowTips("有选项的描述为空");
            return false;
        }

        return true;
    }


    /// <summary>
    /// 保存试题XMl文件
    /// </summary>
    public void SaveQZX()
    {
        if (CheckQuizRight())
        {
            if (willInsertNum != -1) //新建试题并保存（编辑器显示更改，编辑器）
            {
                // The pending page is inserted, then becomes the current index and is reloaded
                // from the XML before the pending position is cleared.
                NewQuizXMLNode();

                curQuizNum = willInsertNum;
                ShowQuiz(curQuizNum);
                willInsertNum = -1;
            }
            else //修改并保存试题（编辑器显示更改，编辑器）
            {
                UpdateCurQuizXMLNode();
            }
            

            // Insert and update both end by rewriting the whole file.
            SaveXML(quizDoc, qzxPath);
            // Callers test this flag right after SaveQZX to learn whether the save went through.
            haveChanged = false;
            
            TipsWinManager.Instance.ShowTips("电子试卷已保存");

            UpdateBtnStatus();
        }
        else
        {
            // On failure nothing is written and haveChanged stays true, so the caller's follow-up
            // action does not run.
            MsgWinManager.Instance.ShowMsg("试题录入有误，请检查后再保存");
        }
    }


    /// <summary>
    /// 将试题XML文档写入文件（编辑器显示更改，编辑器）
    /// </summary>
    /// <param name="quizXDoc"></param>
    /// <param name="qzxPath"></param>
    /// <param name="actionAfterSaving"></param>
    private void SaveXML(XmlDocument _quizXDoc, string qzxPath, Action _actionAfterSaving = null)
    {
        using StreamWriter xmlWriter = new StreamWriter(qzxPath, false, new UTF8Encoding(false));
        // The writer overwrites the file and encodes UTF-8 without a byte order mark, matching the
        // utf-8 declaration.
        _quizXDoc.Save(xmlWriter);
        xmlWriter.Dispose();
        xmlWriter.Close();
        Debug.Log("试题已保存到：" + qzxPath);
        // Asks the operating system to open the saved file after each save.
        Application.OpenURL(qzxPath);

        _actionAfterSaving?.Invoke();
    }

    /// <summary>
    /// 退出试题编辑
    /// </summary>
    public void QuitEdittingQuiz()
    {
        if (haveChanged)
        {
            // Hides the editor only after a successful save; a failed save keeps it open with the
            // edits.
            MsgWinManager.Instance.ShowMsg("是否保存当前试题并退出", "保存", "不保存", () =>
            {
                SaveQZX();
                if (!haveChanged)
                {
                    gameObject.SetActive(false);
                    ResetPara();
                }
            }, () =>
            {
                gameObject.SetActive(false);
                ResetPara();
            });
        }
        else
        {
            // Even with no changes, quitting asks for confirmation.
            MsgWinManager.Instance.ShowMsg("是否退出试题编辑", "确定", () =>
            {
                gameObject.SetActive(false);
                ResetPara();
            });
        }
    }

    /// <summary>
    /// 退出编辑界面时重置参数
    /// </summary>
    private void ResetPara()
    {
        // The document is dropped, so the editor needs CreateQZX or OpenQZX before any page can be
        // shown again.
        quizXDocRootEle = null;
        quizDoc=null;
        curQuizNum = -1;
        willInsertNum = -1;
        haveChanged = false;
        titleIF.SetTextWithoutNotify("");
        analyseIF.SetTextWithoutNotify("");
        for (int i = 2; i < optionsParent.childCount - 1; i++)
        {
            Destroy(optionsParent.GetChild(i).gameObject);
        }

        pageText.text = "";
        // The question body stays hidden until a paper is created or opened.
        quizBodyRectTran.gameObject.SetActive(false);
    }
}
