// The quiz-paper editor: its toolbar, the page body (question, analysis, options and the add
// button, in the order QuizEditor counts them), the option prefab and the button wiring.
using UnityEngine;
using UnityEngine.UI;

public partial class Scene
{
    private void BuildQuiz()
    {
        GameObject window = Go("QuizEditor", null);
        QuizEditor quiz = window.AddComponent<QuizEditor>();

        Transform toolbar = Go("Toolbar", window.transform).transform;
        // Unlike the course editors, the quiz editor has its toolbar wired here, to QuizEditor's
        // own methods.
        Btn(toolbar, "NewPaperBtn", "新建试卷").onClick.AddListener(quiz.CreateQZX);
        Btn(toolbar, "OpenPaperBtn", "打开试卷").onClick.AddListener(quiz.OpenQZX);
        quiz.saveQuizBtn = Btn(toolbar, "SaveBtn", "保存");
        quiz.saveQuizBtn.onClick.AddListener(quiz.SaveQZX);
        Btn(toolbar, "BackBtn", "退出").onClick.AddListener(quiz.QuitEdittingQuiz);

        // The page body starts inactive, so show lists nothing under it and click reports its
        // buttons as hidden.
        GameObject body = Go("Body", window.transform, false);
        quiz.quizBodyRectTran = (RectTransform)body.transform;
        Transform pager = Go("Pager", body.transform).transform;
        quiz.preQuizBtn = Btn(pager, "PreBtn", "上一题");
        quiz.preQuizBtn.onClick.AddListener(quiz.PreQuiz);
        quiz.pageText = Label(pager, "PageText", "");
        quiz.nextQuizBtn = Btn(pager, "NextBtn", "下一题");
        quiz.nextQuizBtn.onClick.AddListener(quiz.NextQuiz);
        quiz.newQuizBtn = Btn(pager, "NewQuizBtn", "添加试题");
        quiz.newQuizBtn.onClick.AddListener(quiz.CreateQuiz);
        quiz.deleteBtn = Btn(pager, "DeleteBtn", "删除试题");
        quiz.deleteBtn.onClick.AddListener(quiz.DeleteQuiz);

        // The Content layout is also optionsParent, so the option rows share a parent with the
        // question and analysis fields.
        quiz.contentUpdateLayout = Add<UpdateLayout>(body.transform, "Content");
        quiz.optionsParent = (RectTransform)quiz.contentUpdateLayout.transform;
        // Question, Analysis and AddOptionBtn are created in that order and become children 0, 1
        // and 2 of Content.
        quiz.titleIF = Field(quiz.optionsParent, "Question");
        quiz.analyseIF = Field(quiz.optionsParent, "Analysis");
        quiz.addOptionBtn = Btn(quiz.optionsParent, "AddOptionBtn", "添加选项");
        quiz.addOptionBtn.onClick.AddListener(quiz.AddOption);

        // The option prefab has a Toggle on its root, a Text field and a RemoveBtn; nothing in it
        // is wired here.
        GameObject option = Prefab("Option");
        option.AddComponent<Toggle>();
        Field(option.transform, "Text");
        Btn(option.transform, "RemoveBtn", "×");
        quiz.optionRTPrefab = (RectTransform)option.transform;

        AddWindow("QuizBtn", "试卷编辑", window);
    }
}
