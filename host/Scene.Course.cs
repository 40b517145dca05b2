// The course editor: the window root opened from the menu, with the toolbar and the resource
// library settings beside the object that carries CourseEdittingWindow (they stay usable while the
// script hides itself through its CanvasGroup), the title fields, the two tabs with their content
// lists, and the row prefabs with the children the script finds (child 0 of a row is its Title; the
// rows below it are added into the row itself).
using ModuleCourse;
using UnityEngine;
using UnityEngine.UI;

public partial class Scene
{
    partial void BuildCourse()
    {
        GameObject root = Go("CourseEditor", null);
        Transform toolbar = Go("Toolbar", root.transform).transform;
        Transform library = Go("Library", root.transform).transform;
        GameObject window = Go("Window", root.transform);
        CourseEdittingWindow course = window.AddComponent<CourseEdittingWindow>();
        course.newCourseBtn = Btn(toolbar, "NewBtn", "新建课程");
        course.openCourseBtn = Btn(toolbar, "OpenBtn", "打开课程");
        course.saveCourseBtn = Btn(toolbar, "SaveBtn", "保存");
        course.exportBtn = Btn(toolbar, "ExportBtn", "导出");
        course.backBtn = Btn(toolbar, "BackBtn", "退出");
        course.usingSrcLibToggle = Tog(library, "UseLibToggle", "使用资源库");
        course.setSrcRootPathBtn = Btn(library, "SetRootBtn", "资源库目录");
        course.srcRootPathtext = Label(library, "RootPath", "");
        course.platformSwitcher = platformSwitcher;

        Transform win = Go("CourseEditWin", window.transform).transform;
        Transform title = Go("Title", win).transform;
        Field(title, "name");
        Field(title, "intro");
        Field(title, "tags");
        Btn(title, "ImportBtn", "从文件夹导入");
        course.courseChapterButton = Btn(win, "ChaptersTab", "章节");
        course.courseLinesListButton = Btn(win, "CourseLinesTab", "课程线");
        // The tab panels hold no rows: the script looks up the add buttons of new rows with
        // GetComponentInChildren, which finds nothing under an inactive panel.
        course.coursePanel = Go("ChaptersPanel", win);
        course.courseLinePanel = Go("CourseLinesPanel", win);
        course.myCourseUpdateLayout = Add<UpdateLayout>(win, "Chapters");
        course.chapterPaContent = (RectTransform)course.myCourseUpdateLayout.transform;
        course.myCourseLineUpdateLayout = Add<UpdateLayout>(win, "CourseLines");
        course.courseLinePaContent = (RectTransform)course.myCourseLineUpdateLayout.transform;

        course.chapterItemPrefab = RowPrefab("Chapter", "AddSub");
        course.subjectItemPrefab = RowPrefab("Subject", "AddSrc");
        course.courseLineItemPrefab = RowPrefab("CourseLine", "AddSrc");
        course.srcItemPrefab = SourcePrefab();
        course.courseLineSrcItemPrefab = course.srcItemPrefab;
        course.addChapterButtonRectTranPrefab = ButtonPrefab("AddChapterBtn", "添加章");
        course.courseLineAddBtnPrefab = ButtonPrefab("AddCourseLineBtn", "添加课程线");

        AddWindow("CourseBtn", "课程编辑", root);
    }

    /// <summary>A chapter, subject or course-line row: Title with its fields and buttons.</summary>
    private static RectTransform RowPrefab(string name, string addButton)
    {
        GameObject row = Prefab(name);
        Transform title = Go("Title", row.transform).transform;
        Btn(title, "Icon", "展开");
        Label(title, "id", "");
        Field(title, "name");
        Field(title, "intro");
        Btn(title, addButton, "+");
        Btn(title, "ImportBtn", "导入");
        Btn(title, "UpBtn", "↑");
        Btn(title, "DownBtn", "↓");
        Btn(title, "CloseBtn", "×");
        return (RectTransform)row.transform;
    }

    private static RectTransform SourcePrefab()
    {
        GameObject row = Prefab("Source");
        Transform title = Go("Title", row.transform).transform;
        Add<Toggle>(Go("Icon", title).transform, "Toggle");
        Label(title, "id", "");
        Field(title, "name");
        Field(title, "urlInputField");
        Btn(title, "urlReset", "…");
        Field(title, "para");
        Btn(title, "UpBtn", "↑");
        Btn(title, "DownBtn", "↓");
        Btn(title, "CloseBtn", "×");
        return (RectTransform)row.transform;
    }

    private static RectTransform ButtonPrefab(string name, string label)
    {
        Button button = Btn(null, name, label);
        button.gameObject.MarkAsPrefab();
        return (RectTransform)button.transform;
    }
}
