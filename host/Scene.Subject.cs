// The subject editor: its toolbar and library settings (usable while the editor is hidden, so
// outside the object that carries the script), the editor body that SubjectEdittingWindow hides
// through its CanvasGroup (title, intro, import and add buttons, the sources list) and the source
// row prefab that the subject and course-line editors instantiate.
using ModuleCourse;
using UnityEngine;
using UnityEngine.UI;

public partial class Scene
{
    partial void BuildSubject()
    {
        GameObject window = Go("SubjectWindow", null);
        Transform toolbar = Go("Toolbar", window.transform).transform;
        SubjectEdittingWindow subject = Go("SubjectEditor", window.transform).AddComponent<SubjectEdittingWindow>();
        subject.newSubjectBtn = Btn(toolbar, "NewBtn", "新建主题");
        subject.openSubjectBtn = Btn(toolbar, "OpenBtn", "打开主题");
        subject.saveSubjectBtn = Btn(toolbar, "SaveBtn", "保存");
        subject.exportSubjectBtn = Btn(toolbar, "ExportBtn", "导出");
        subject.importFromFolderBtn = Btn(toolbar, "ImportFromFolderBtn", "从文件夹导入");
        subject.backBtn = Btn(toolbar, "BackBtn", "退出");
        subject.usingSrcLibToggle = Tog(toolbar, "UsingSrcLib", "使用资源库");
        subject.setSrcRootPathBtn = Btn(toolbar, "SetSrcRootPathBtn", "资源库目录");
        subject.srcRootPathtext = Label(toolbar, "SrcRootPath", "");

        Transform body = Go("CourseEditWin", subject.transform).transform;
        Transform title = Go("Title", body).transform;
        subject.titleIF = Field(title, "name");
        subject.introIF = Field(title, "intro");
        Btn(title, "ImportBtn", "导入文件夹");
        subject.addSrcBtn = Btn(body, "AddSrcBtn", "添加资源");
        subject.myCourseUpdateLayout = Add<UpdateLayout>(body, "Sources");
        subject.sourcesPaContent = (RectTransform)subject.myCourseUpdateLayout.transform;
        subject.srcItemPrefab = SrcItemPrefab();
        subject.platformSwitcher = platformSwitcher;

        AddWindow("SubjectBtn", "主题编辑", window);
    }

    /// <summary>A source row: Title with id, name, url, urlReset, para, CloseBtn, UpBtn and DownBtn.</summary>
    private static RectTransform SrcItemPrefab()
    {
        GameObject item = Prefab("SrcItem");
        Transform title = Go("Title", item.transform).transform;
        Label(title, "id", "");
        Field(title, "name");
        Label(title, "url", "");
        Btn(title, "urlReset", "重设");
        Field(title, "para");
        Btn(title, "CloseBtn", "×");
        Btn(title, "UpBtn", "上移");
        Btn(title, "DownBtn", "下移");
        return (RectTransform)item.transform;
    }
}
