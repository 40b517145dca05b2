/*
 * Edits a text in two modes and saves it as tagged rich text. In input mode the user types plain
 * lines into one InputField. Turning input mode off splits those lines into paragraphs, each shown
 * as an instantiated row whose Text wraps it in the size and bold tags of its ParaLevel. The level
 * toggles change the level of the selected row. Saving writes one tagged line per paragraph, and
 * opening a file reads the tags back into levels. paraList, paraLevelList and paraTextsList are
 * kept parallel by index, curParaNum picks the selected row, and haveChanged drives the save
 * button and the save prompts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 文本编辑器
/// </summary>
public class TextEditor : MonoBehaviour
{
    /// <summary>
    /// 粗体标签
    /// </summary>
    public const string BoldLabel = "<b>";
    /// <summary>
    /// 斜体标签
    /// </summary>
    public const string ItalicLabelL = "<i>";
    /// <summary>
    /// 字体大小标签
    /// </summary>
    public const string SizeLabelL = "<size>";
    /// <summary>
    /// 字体颜色标签
    /// </summary>
    public const string ColorLabelL = "<color>";
    /// <summary>
    /// 文件路径
    /// </summary>
    string path;
    /// <summary>
    /// 段落级别字符串左侧富文本(包括结尾符) 
    /// </summary>
    public Dictionary<ParaLevel, string> dicParaLevel2LeftLabel = new Dictionary<ParaLevel, string>();
    /// <summary>
    /// 段落级别字符串右侧富文本(包括结尾符)  
    /// </summary>
    public Dictionary<ParaLevel, string> dicParaLevel2RightLabel = new Dictionary<ParaLevel, string>();
    /// <summary>
    /// Instantiated once per paragraph. Its root needs a Button and a Text, an InputField somewhere
    /// below it (it may be inactive), and a first child that serves as the selection marker.
    /// </summary>
    public RectTransform paraRectTranPrefab;
    public RectTransform paraRectTransParent;
    /// <summary>
    /// 存储时，每一行的文本块
    /// </summary>
    List<TextBlock> textBlocksList = new List<TextBlock>();
    /// <summary>
    /// 每一段的文本
    /// </summary>
    List<Text> paraTextsList = new List<Text>();
    /// <summary>
    /// Paragraph text without tags, index-aligned with paraLevelList and paraTextsList.
    /// </summary>
    List<string> paraList = new List<string>();
    /// <summary>
    /// May be shorter than paraList; a paragraph with no entry is treated as Para everywhere it is
    /// read.
    /// </summary>
    List<ParaLevel> paraLevelList = new List<ParaLevel>();
    /// <summary>
    /// inputfield下每一行的分割的个数
    /// </summary>
    List<int> parasSplitNum = new List<int>();
    /// <summary>
    /// Set by typing, level changes, mode switches and opening a file, and cleared by saving and
    /// resetting. Update copies it into the save button every frame.
    /// </summary>
    private bool haveChanged;
    /// <summary>
    /// 设置段落的层级
    /// </summary>
    int curParaNum;
    #region 各种按钮
    public Button backTextBtn;
    /// <summary>
    /// 重置
    /// </summary>
    public Button newTextBtn;
    public Button openTextBtn;
    public Button saveTextBtn;
    public CanvasGroup toggleGroupCanvasGroup;
    public Toggle inputModeToggle;
    public Toggle titleToggle;
    public Toggle subTitleToggle;
    public Toggle head1Toggle;
    public Toggle head2Toggle;
    public Toggle head3Toggle;
    public Toggle boldParaToggle;
    public Toggle paraToggle;
    public InputField contentIF;
    #endregion
    #region Url文本
    int selectStart;
    int selectEnd;
    #endregion
    /// <summary>
    /// Left and right tags for each level must pair up exactly, because saving writes them and
    /// ParseParaLevel and ParseRichTextToParaToInputField recognise levels by them.
    /// </summary>
    void Awake()
    {
        
        #region 添加对应标签
        dicParaLevel2LeftLabel.Add(ParaLevel.Title, "<size=34><b>");
        dicParaLevel2RightLabel.Add(ParaLevel.Title, "</b></size>");

        dicParaLevel2LeftLabel.Add(ParaLevel.Subtitle, "<size=30>");
        dicParaLevel2RightLabel.Add(ParaLevel.Subtitle, "</size>");

        dicParaLevel2LeftLabel.Add(ParaLevel.Head1, "<size=30><b>");
        dicParaLevel2RightLabel.Add(ParaLevel.Head1, "</b></size>");

        dicParaLevel2LeftLabel.Add(ParaLevel.Head2, "<size=28><b>");
        dicParaLevel2RightLabel.Add(ParaLevel.Head2, "</b></size>");

        dicParaLevel2LeftLabel.Add(ParaLevel.Head3, "<size=26><b>");
        dicParaLevel2RightLabel.Add(ParaLevel.Head3, "</b></size>");

        dicParaLevel2LeftLabel.Add(ParaLevel.BoldPara, "<size=24><b>");
        dicParaLevel2RightLabel.Add(ParaLevel.BoldPara, "</b></size>");

        dicParaLevel2LeftLabel.Add(ParaLevel.Para, "<size=24>");
        dicParaLevel2RightLabel.Add(ParaLevel.Para, "</size>");

        #endregion
      
    }
    void Start()
    {
        // Runs before the field's listener is added, so clearing the field here does not mark the
        // text as changed.
        ResetPara();
        UpdateBtnStatus();
        contentIF.onValueChanged.AddListener((b) =>
        {
            haveChanged = true;
        });


        backTextBtn.onClick.AddListener(QuitEdittingText);
        newTextBtn.onClick.AddListener(CreateText);
        openTextBtn.onClick.AddListener(OpenText);
        // Wrapped in a lambda because onClick takes a parameterless action, while SaveText has an
        // optional parameter.
        saveTextBtn.onClick.AddListener(() => { SaveText(); });
        inputModeToggle.onValueChanged.AddListener(SwitchInputMode);

        // Each level toggle acts only when it turns on. UpdateBtnStatus sets them without
        // notifying, so syncing the toolbar never changes a level.
        titleToggle.onValueChanged.AddListener((b) => {

            if (b)
            {
                SetHeadLevel(ParaLevel.Title);
            }

        });
        subTitleToggle.onValueChanged.AddListener((b) =>
        {
            if (b)
            {
                SetHeadLevel(ParaLevel.Subtitle);
            }

        });
        head1Toggle.onValueChanged.AddListener((b) =>
        {
            if (b)
            {
                SetHeadLevel(ParaLevel.Head1);
            }

        });
        
        head2Toggle.onValueChanged.AddListener((b) =>
        {
            if (b)
            {
                SetHeadLevel(ParaLevel.Head2);
            }

        });
        head3Toggle.onValueChanged.AddListener((b) =>
        {
            if (b)
            {
                SetHeadLevel(ParaLevel.Head3);
            }

        });
        boldParaToggle.onValueChanged.AddListener((b) =>
        {
            if (b)
            {
                SetHeadLevel(ParaLevel.BoldPara);
            }

        });
        paraToggle.onValueChanged.AddListener((b) =>
        {
            if (b)
            {
                SetHeadLevel(ParaLevel.Para);
            }

        });
    }
    /// <summary>
    /// 切换输入模式
    /// </summary>
    /// <param name="b"></param>
    void SwitchInputMode(bool b)
    {
        // On: shows the field, filled from paraList. Off: parses the field into paragraphs and
        // rebuilds the rows.
        contentIF.gameObject.SetActive(b);

        if (b)//以普通文本输入模式
        {
            string tempStr = "";
            for (int i = 0, count = paraList.Count; i < count; i++)
            {
                // Each paragraph is followed by a newline, so ["A","B"] becomes "A\nB\n". The
                // trailing empty piece this leaves after a split is skipped by ParseInputField.
                tempStr = tempStr + paraList[i] + "\n";
            }
            contentIF.text = tempStr;


        }
        else
        {

            ParseInputField();
            UpdateParasUI();

        }
        UpdateBtnStatus();
        haveChanged = true;
    }
    /// <summary>
    /// 解析富文本到段落列表和输入框
    /// </summary>
    /// <param name="str"></param>
    void ParseRichTextToParaToInputField(string str)
    {
        // Reads the text of an opened file. Blank lines are dropped, so paraList and paraLevelList
        // stay aligned one entry per non-empty line.
        paraList.Clear();
        paraLevelList.Clear();
        string contentIFStr = "";
        string[] split = str.Split('\n');
        for (int i = 0, length = split.Length; i < length; i++)
        {
            // A line ending in CRLF keeps no carriage return, so its right label sits at the end.
            string pStr = split[i].TrimEnd('\r');
            if (pStr != "")
            {
                ParaLevel paraLevel = ParseParaLevel(pStr);
                paraLevelList.Add(paraLevel);
                // Tags are stripped only when the line starts with its level's left tag and is
                // long enough to hold both tags. Then the left tag and as many trailing characters
                // as the right tag has are cut. "<size=34><b>Hi</b></size>" becomes Title with
                // "Hi". An untagged line "plain" becomes Para and is kept whole.
                if (pStr.StartsWith(dicParaLevel2LeftLabel[paraLevel]) && pStr.Length >= dicParaLevel2LeftLabel[paraLevel].Length + dicParaLevel2RightLabel[paraLevel].Length)
                {
                    pStr = pStr.Remove(0, dicParaLevel2LeftLabel[paraLevel].Length);
                    pStr = pStr.Remove(pStr.Length - dicParaLevel2RightLabel[paraLevel].Length);
                }
                paraList.Add(pStr);
                contentIFStr = contentIFStr + pStr + "\n";
            }

        }
        // Setting the field text fires its value-changed listener, which marks the text as
        // changed.
        contentIF.text = contentIFStr;
    }
    /// <summary>
    /// 解析输入框
    /// </summary>
    void ParseInputField()
    {

        // Rebuilds paraList from the field's lines and fits paraLevelList to them. Levels past the
        // line count are removed. Each non-empty line at or past the count of built rows appends a
        // Para level at the end. Example: 2 rows with [Title, Para] and text "A\nB\nC\n" split
        // into 4 pieces. Nothing is trimmed, A and B keep their levels, and C appends Para.
        paraList.Clear();
        Debug.Log("contentIF.text：" + contentIF.text);
        string[] split = contentIF.text.Split('\n');
        if (split.Length < paraLevelList.Count)
        {
            //减少段落，移除多余级别
            paraLevelList.RemoveRange(split.Length, paraLevelList.Count-split.Length);
        }
        for (int i = 0, length = split.Length; i < length; i++)
        {

            // The index i counts blank lines as well, so it is the line position, not the
            // paragraph position.
            if (split[i] != "")
            {
                paraList.Add(split[i]);
                if (i >= paraTextsList.Count)//已有的全都用自定义的
                {
                    //增加段落，添加新级别
                    paraLevelList.Add(ParaLevel.Para);
                }
            }
        }

    }
    /// <summary>
    /// 根据段落列表更新UI
    /// </summary>
    void UpdateParasUI()
    {
        // Destroy is deferred to the end of the frame, so the children keep their indexes while
        // this loop runs.
        for (int i = 0, count = paraRectTransParent.childCount; i < count; i++)//清空原来的
        {
            Destroy(paraRectTransParent.GetChild(i).gameObject);
        }
        paraTextsList.Clear();
        // The rows are new, so the selection starts again at the first one.
        curParaNum = 0;
        for (int i = 0, length = paraList.Count; i < length; i++)//加载当前的
        {
            // A per-iteration copy, because a for loop's variable is shared by every closure made
            // in the loop.
            int paraIndex = i;
            GameObject go = Instantiate(paraRectTranPrefab, paraRectTransParent).gameObject;
            go.SetActive(true);
            go.GetComponent<Button>().onClick.AddListener(() =>
            {
                curParaNum = paraIndex;
                UpdateBtnStatus();
                
            });
            // Edits in a row write straight back into paraList. The bounds check guards against a
            // list that has shrunk since the row was built.
            go.GetComponentInChildren<InputField>(true).onValueChanged.AddListener((s) =>
            {
                if (paraIndex < paraList.Count)
                {
                    paraList[paraIndex] = s;
                }



            });
            Text text = go.GetComponent<Text>();
            ParaLevel paraLevel;
            if (i < paraLevelList.Count)
            {
                paraLevel = paraLevelList[i];
            }
            else
            {
                paraLevel = ParaLevel.Para;
            }
            // A Head2 paragraph "Intro" is shown as "<size=28><b>Intro</b></size>".
            text.text = dicParaLevel2LeftLabel[paraLevel] + paraList[i] + dicParaLevel2RightLabel[paraLevel];
            paraTextsList.Add(text);
            Debug.Log(paraList[i]??"");
        }

    }
    void Update()
    {
        // Keeps the save button in line with haveChanged, even after code paths that set the flag
        // without calling UpdateBtnStatus.
        saveTextBtn.interactable = haveChanged;
    }
    #region 工具栏功能
    public void CreateText()
    {
        // Save runs ResetPara as its completion callback, so the reset waits until the save dialog
        // has written the file.
        if (haveChanged)
        {
            MsgWinManager.Instance.ShowMsg("是否保存当前文本", "保存", "不保存", () => { SaveText(ResetPara); }, ResetPara);
        }
        else
        {
            ResetPara();
        }
    }


    public void OpenText()
    {
        if (haveChanged)
        {
            MsgWinManager.Instance.ShowMsg("是否保存当前文本", "保存", "不保存", () => { SaveText(OpenTextFile); }, OpenTextFile);
        }
        else
        {
            OpenTextFile();
        }


    }
    /// <summary>
    /// Opening resets the editor, reads the whole file, and leaves it in input mode with the text
    /// shown in the field. Rows are built only when input mode is turned off.
    /// </summary>
    void OpenTextFile()
    {
        SimpleFileBrowser.FileBrowser.SetFilters(false, new string[] { ".txt" });
        SimpleFileBrowser.FileBrowser.SetDefaultFilter(".txt");
        // The callback runs only when a file is chosen; cancelling leaves the editor as it was.
        SimpleFileBrowser.FileBrowser.ShowLoadDialog((_path) =>
        {

            ResetPara();
            #region 显示文本到屏幕上
            inputModeToggle.SetIsOnWithoutNotify(true);
            string str = System.IO.File.ReadAllText(_path);
            ParseRichTextToParaToInputField(str);
            UpdateBtnStatus();

            // The chosen path is kept, so a later save overwrites this file without asking for a
            // location.
            path = _path;
            haveChanged = true;


            #endregion

        }, null,
        false,
        Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
        "打开文本",
        "确定");
    }
    /// <summary>
    /// 更新按钮状态
    /// </summary>
    void UpdateBtnStatus()
    {

        saveTextBtn.interactable = haveChanged;
        // The level toolbar is shown only in paragraph mode with a non-empty field.
        toggleGroupCanvasGroup.gameObject.SetActive(!(inputModeToggle.isOn)&&contentIF.text!="");
        // All level toggles are cleared silently; then at most one is turned on, for the selected
        // row's level. If the selected row has no level entry, none is on.
        titleToggle.SetIsOnWithoutNotify(false);
        subTitleToggle.SetIsOnWithoutNotify(false);
        head1Toggle.SetIsOnWithoutNotify(false);
        head2Toggle.SetIsOnWithoutNotify(false);
        head3Toggle.SetIsOnWithoutNotify(false);
        boldParaToggle.SetIsOnWithoutNotify(false);
        paraToggle.SetIsOnWithoutNotify(false);
        for (int i = 0, count = paraTextsList.Count; i < count; i++)
        {
            if (i == curParaNum)
            {
                // The row's first child is the selection marker; it is shown only on the selected
                // row.
                paraTextsList[i].transform.GetChild(0).gameObject.SetActive(true);

                if (i < paraLevelList.Count)
                {
                    switch (paraLevelList[i])
                    {
                        case ParaLevel.Title:
                            titleToggle.SetIsOnWithoutNotify(true);
                            break;
                        case ParaLevel.Subtitle:
                            subTitleToggle.SetIsOnWithoutNotify(true);
                            break;
                        case ParaLevel.Head1:
                            head1Toggle.SetIsOnWithoutNotify(true);
                            break;
                        case ParaLevel.Head2:

                            head2Toggle.SetIsOnWithoutNotify(true);
                            break;
                        case ParaLevel.Head3:
                            head3Toggle.SetIsOnWithoutNotify(true);
                            break;
                        case ParaLevel.BoldPara:
                            boldParaToggle.SetIsOnWithoutNotify(true);
                            break;
                        default:
                            paraToggle.SetIsOnWithoutNotify(true);
                            break;

                    }
                }

            }
            else
            {
                paraTextsList[i].transform.GetChild(0).gameObject.SetActive(false);
            }

        }
    }

    void SetHeadLevel(ParaLevel paraLevel)
    {
        // With no paragraphs the level list is not updated, but the next line still indexes the
        // text and paragraph lists.
        if (curParaNum < paraLevelList.Count)
        {
            paraLevelList[curParaNum] = paraLevel;
        }
        // Re-renders the selected row with the new level's tags.
        paraTextsList[curParaNum].text = dicParaLevel2LeftLabel[paraLevel] + paraList[curParaNum] + dicParaLevel2RightLabel[paraLevel];
        haveChanged = true;
    }
    /// <summary>
    /// 保存文本
    /// </summary>
    public void SaveText(Action doneAction = null)
    {
        string str;
        // In input mode a text that already has paragraphs (opened from a file, or put into
        // paragraph mode) is parsed first, as the switch to paragraph mode does, so what the field
        // holds is saved with its tags; a text never split into paragraphs is saved as typed.
        if (inputModeToggle.isOn && paraList.Count > 0)
        {
            ParseInputField();
        }
        // Example: paragraphs ["Intro","Body"] with levels [Head1] give
        // "<size=30><b>Intro</b></size>\n<size=24>Body</size>\n"; the paragraph with no level is
        // saved as Para.
        if (paraList.Count >0)//读取层级
        {
            str = "";
            for (int i = 0, count = paraList.Count; i < count; i++)
            {
                if (i < paraLevelList.Count)
                {
                    str = str + dicParaLevel2LeftLabel[paraLevelList[i]] + paraList[i] + dicParaLevel2RightLabel[paraLevelList[i]] + "\n";
                }
                else
                {
                    str = str + dicParaLevel2LeftLabel[ParaLevel.Para] + paraList[i] + dicParaLevel2RightLabel[ParaLevel.Para] + "\n";
                }
            }
        }
        else//普通文本模式
        {
            // A text never split into paragraphs is saved untagged. When opened again, each of its
            // lines becomes a Para.
            str = contentIF.text;
        }
       
        // Without a path the file is written only inside the save dialog's callback, so doneAction
        // runs only when a location is confirmed; cancelling runs nothing.
        if (string.IsNullOrEmpty(path))
        {
            SimpleFileBrowser.FileBrowser.SetFilters(true, new string[] { ".txt" });
            SimpleFileBrowser.FileBrowser.SetDefaultFilter(".txt");
            SimpleFileBrowser.FileBrowser.ShowSaveDialog((_path) =>
            {
                #region 保存弹窗和路径
                Debug.Log(_path);
                path = _path;
                // Written as UTF-8 without a byte-order mark.
                System.IO.File.WriteAllText(path, str, new System.Text.UTF8Encoding(false));
                TipsWinManager.Instance.ShowTips("文本文件已保存", 0f);
                haveChanged = false;
                UpdateBtnStatus();
                doneAction?.Invoke();
                #endregion
            }, null,
            false,
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
            "新建文本",
            "保存");
        }
        else
        {
            // A known path is overwritten directly, with no dialog.
            System.IO.File.WriteAllText(path, str, new System.Text.UTF8Encoding(false));
            TipsWinManager.Instance.ShowTips("文本文件已保存", 0f);
            UpdateBtnStatus();
            haveChanged = false;
            doneAction?.Invoke();
        }


    }
    /// <summary>
    /// 退出文本编辑
    /// </summary>
    public void QuitEdittingText()
    {
        if (haveChanged)
        {
            // In both branches the window is hidden and reset. When saving, that happens only
            // after the save completes.
            MsgWinManager.Instance.ShowMsg("是否保存当前文本并退出", "保存", "不保存", ()=> { SaveText(() => { gameObject.SetActive(false);ResetPara(); }); }, () => { gameObject.SetActive(false); ResetPara(); });//如果修改过就保存
        }
        else
        {
            MsgWinManager.Instance.ShowMsg("是否退出文本编辑", "确定", () => { gameObject.SetActive(false); ResetPara(); });

        }

    }
    /// <summary>
    /// 重置文本
    /// </summary>
    void ResetPara()
    {
        // Clearing the path makes the next save ask for a location again.
        path = "";
        haveChanged = false;
        inputModeToggle.SetIsOnWithoutNotify(true);
        toggleGroupCanvasGroup.gameObject.SetActive(false);
        contentIF.gameObject.SetActive (true);
        contentIF.text = "";
        // The placeholder text tells the user to type and then turn off input mode to format
        // paragraphs.
        contentIF.placeholder.GetComponent<Text>().text = "输入内容，然后关闭输入模式，进行段落格式设置。";
        paraLevelList.Clear();
        paraList.Clear();
        paraTextsList.Clear();
    }
    #endregion

    #region 解析富文本
    /// <summary>
    /// 解析段落层级
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    ParaLevel ParseParaLevel(string str)
    {
        // Order matters here. Subtitle's left tag "<size=30>" is a prefix of Head1's
        // "<size=30><b>", and Subtitle's right tag "</size>" appears in every Head1 line. So Head1
        // must be tested first, or "<size=30><b>X</b></size>" would be read as Subtitle. Lines
        // matching no level fall back to Para.
        if (str.StartsWith(dicParaLevel2LeftLabel[ParaLevel.Title]) && str.Contains(dicParaLevel2RightLabel[ParaLevel.Title]))
        {
            return ParaLevel.Title;
        }

        else if (str.StartsWith(dicParaLevel2LeftLabel[ParaLevel.Head1]) && str.Contains(dicParaLevel2RightLabel[ParaLevel.Head1]))
        {
            return ParaLevel.Head1;
        }
        else if (str.StartsWith(dicParaLevel2LeftLabel[ParaLevel.Head2]) && str.Contains(dicParaLevel2RightLabel[ParaLevel.Head2]))
        {
            return ParaLevel.Head2;
        }
        else if (str.StartsWith(dicParaLevel2LeftLabel[ParaLevel.Head3]) && str.Contains(dicParaLevel2RightLabel[ParaLevel.Head3]))
        {
            return ParaLevel.Head3;
        }
        else if (str.StartsWith(dicParaLevel2LeftLabel[ParaLevel.BoldPara]) && str.Contains(dicParaLevel2RightLabel[ParaLevel.BoldPara]))
        {
            return ParaLevel.BoldPara;
        }
        else if (str.StartsWith(dicParaLevel2LeftLabel[ParaLevel.Subtitle]) && str.Contains(dicParaLevel2RightLabel[ParaLevel.Subtitle]))
        {
            return ParaLevel.Subtitle;
        }
        else
        {
            return ParaLevel.Para;
        }
    }
    #endregion
}
