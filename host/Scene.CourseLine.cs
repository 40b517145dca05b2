// The course-line editor: the same layout as the subject editor (Scene.Subject.cs), with
// CourseLineEdittingWindow on the editor body.
using ModuleCourse;
using UnityEngine;

public partial class Scene
{
    partial void BuildCourseLine()
    {
        GameObject window = Go("CourseLineWindow", null);
        Transform toolbar = Go("Toolbar", window.transform).transform;
        // The toolbar is a sibling of the object that carries the script, not a child of it,
        // matching the subject editor's layout.
        CourseLineEdittingWindow line = Go("CourseLineEditor", window.transform).AddComponent<CourseLineEdittingWindow>();
        line.newCourseLineBtn = Btn(toolbar, "NewBtn", "新建课程线");
        line.openCourseLineBtn = Btn(toolbar, "OpenBtn", "打开课程线");
        line.saveCourseLineBtn = Btn(toolbar, "SaveBtn", "保存");
        line.exportCourseLineBtn = Btn(toolbar, "ExportBtn", "导出");
        line.importFromFolderBtn = Btn(toolbar, "ImportFromFolderBtn", "从文件夹导入");
        line.backBtn = Btn(toolbar, "BackBtn", "退出");
        line.usingSrcLibToggle = Tog(toolbar, "UsingSrcLib", "使用资源库");
        line.setSrcRootPathBtn = Btn(toolbar, "SetSrcRootPathBtn", "资源库目录");
        line.srcRootPathtext = Label(toolbar, "SrcRootPath", "");

        // The body sits under the script's object, so a control path looks like
        // CourseLineWindow/CourseLineEditor/CourseEditWin/Title/name.
        Transform body = Go("CourseEditWin", line.transform).transform;
        Transform title = Go("Title", body).transform;
        line.titleIF = Field(title, "name");
        line.introIF = Field(title, "intro");
        Btn(title, "ImportBtn", "导入文件夹");
        line.addSrcBtn = Btn(body, "AddSrcBtn", "添加资源");
        // The Sources UpdateLayout is also the parent for the source rows: sourcesPaContent is its
        // own transform.
        line.myCourseUpdateLayout = Add<UpdateLayout>(body, "Sources");
        line.sourcesPaContent = (RectTransform)line.myCourseUpdateLayout.transform;
        // Builds a separate SrcItem prefab for this editor; the subject editor builds its own.
        line.srcItemPrefab = SrcItemPrefab();
        // BuildPlatformSwitcher runs before BuildCourseLine in Scene.Build, so this field is
        // already set.
        line.platformSwitcher = platformSwitcher;

        AddWindow("CourseLineBtn", "课程线编辑", window);
    }
}
