/*
 * Builds one screen from a list of questions. For each question it picks a view model and view by
 * question type, appends the view to a vertical layout, and records the view model in map.
 * AutoFillFromSubject and ValidateAndSave then walk map to reach each child view model.
 */
using System.Windows.Input;
using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Extensions.Logging;
using CheckboxView = TalviBex.View.CheckboxView;

namespace TalviBex.Viewmodel.QuestionViewModels;

public class ScreenViewModel: QuestionsViewModel
{
    /// <summary>
    /// Keys are Question objects, so passing the same question twice makes Add throw.
    /// </summary>
    Dictionary<Question, QuestionsViewModel> map = new();

    private StackLayout screenContent = new StackLayout();

    public StackLayout ScreenContent
    {
        get => screenContent;
        set => SetProperty(ref screenContent, value);
    }

    public ScreenViewModel(List<Question> questions, PetitionAnswers SurveyAnswers, ICommand command): base(null)
    {
        this.SurveyAnswers = SurveyAnswers;
        SetupQuestions(questions, command);
    }

    private void SetupQuestions(List<Question> questions, ICommand command)
    {
        int count = 0;
        int sl_count = 0;
        int q_count = questions.Count;
        // Counts questions with TypeId 3 or 5; this total is compared with the running count of
        // IsSingleLine questions to spot the last one.
        int sl_finished_count = questions.Where(w => w.TypeId == 3 || w.TypeId == 5).Count();
        foreach (Question question in questions)
        {
            count++;
            if (question.IsSingleLine())
            {
                sl_count++;
                Logger.CaptureMessage("FOUND SINGLE LINE QUESTION", LogLevel.Information);
                SingleLineViewModel viewModel = new SingleLineViewModel(question, this.SurveyAnswers);
                // Example: with [single, date, single] where both singles have TypeId 3, the total
                // is 2. The first single gets Next; the second is also the last question (3 of 3),
                // so it gets Go with the caller's command. A last single that is followed by other
                // questions gets Done with a no-op command.
                if (sl_finished_count == sl_count)
                {
                    if (count == q_count)
                    {
                        viewModel.ReturnLastOne = ReturnType.Go;
                        viewModel.NextCommand = command;
                    }
                    else
                    {
                        viewModel.ReturnLastOne = ReturnType.Done;
                        viewModel.NextCommand = new Command(
                            () =>
                            {
                            });
                    }
                }
                else
                {
                    viewModel.ReturnLastOne = ReturnType.Next;
                    viewModel.NextCommand = new Command(
                        () =>
                        {
                        });
                }
                View.QuestionViews.SingleLineView singlelineView = new View.QuestionViews.SingleLineView(viewModel);
                map.Add(question, viewModel);
                this.ScreenContent.Children.Add(singlelineView);
                
            }else if (question.IsStandard())
            {
                Logger.CaptureMessage("FOUND STANDARD QUESTION", LogLevel.Information);
                StandardQuestionViewModel standardQuestionViewModel =
                    new StandardQuestionViewModel(question, GetAnswersForQuestion(question), this.SurveyAnswers, true);
                View.QuestionViews.StandardQuestionView standardQuestionView =
                    new View.QuestionViews.StandardQuestionView(standardQuestionViewModel);
                map.Add(question, standardQuestionViewModel);
                this.ScreenContent.Children.Add(standardQuestionView);
            }else if (question.IsCheckbox())
            {
                CheckboxViewModel checkboxViewModel = new CheckboxViewModel(question,GetAnswersForQuestion(question),this.SurveyAnswers); 
                View.CheckboxView checkboxView = new CheckboxView(checkboxViewModel);
                map.Add(question, checkboxViewModel);
                this.ScreenContent.Children.Add(checkboxView);
            }else if (question.IsDate())
            {
                

                DateViewModel dateViewModel =
                    new DateViewModel(question, GetAnswersForQuestion(question), this.SurveyAnswers);
                View.QuestionViews.DateView dateView =
                    new View.QuestionViews.DateView(dateViewModel);
                map.Add(question, dateViewModel);
                this.ScreenContent.Children.Add(dateView);
            }else if (question.IsStandardMultiple())
            {
                Logger.CaptureMessage("FOUND STANDARD MULTIPLE QUESTION", LogLevel.Information);
                StandardMultipleViewModel standardMultipleViewModel =
                    new StandardMultipleViewModel(question, GetAnswersForQuestion(question), this.SurveyAnswers);
                View.QuestionViews.StandardMultipleView standardMultipleView =
                    new View.QuestionViews.StandardMultipleView(standardMultipleViewModel);
                map.Add(question, standardMultipleViewModel);
                this.ScreenContent.Children.Add(standardMultipleView);
            }else if (question.IsMultiLine())
            {
                Logger.CaptureMessage("FOUND MULTILINE QUESTION", LogLevel.Information);
                MultiLineViewModel multiLineViewModel =
                    new MultiLineViewModel(question, this.SurveyAnswers);
                View.QuestionViews.MultiLineView multiLineView =
                    new View.QuestionViews.MultiLineView(multiLineViewModel);
                map.Add(question, multiLineViewModel);
                this.ScreenContent.Children.Add(multiLineView);
            } else if (question.IsYesNo())
            {
                YesNoViewModel yesNoViewModel = new YesNoViewModel(question, GetAnswersForQuestion(question),
                    this.SurveyAnswers);
                View.QuestionViews.YesNoView yesNoView = new View.QuestionViews.YesNoView(yesNoViewModel);
                map.Add(question, yesNoViewModel);
                this.ScreenContent.Children.Add(yesNoView);
            }
        }
        // Children.Add changes the existing layout without setting the property, so one change
        // notification is raised after all views are added.
        OnPropertyChanged(nameof(ScreenContent));
    }

    /// <summary>
    /// Only standard and single-line questions are autofilled, each awaited in turn.
    /// </summary>
    public override async Task AutoFillFromSubject(Subject subject)
    {
        foreach (Question q in map.Keys)
        {
            if (q.IsStandard() || q.IsSingleLine())
            {
                await map[q].AutoFillFromSubject(subject);
            }
        }
    }

    /// <summary>
    /// Returns false at the first child that fails, leaving earlier children already saved. Date
    /// questions have no branch here, so they are neither validated nor saved by this method.
    /// </summary>
    public bool ValidateAndSave()
    {
        //Save all datums
        foreach (Question q in map.Keys)
        {
            if (q.IsSingleLine())
            {
                var vm = map[q] as SingleLineViewModel;
                if (!vm.ValidateAndSave())
                    return false;
                continue;
            }
            if (q.IsMultiLine())
            {
                var vm = map[q] as MultiLineViewModel;
                if (!vm.ValidateAndSave())
                    return false;
                continue;
            }
            if (q.IsStandard())
            {
                var vm = map[q] as StandardQuestionViewModel;
                if (!vm.ValidateAndSave())
                    return false;
                continue;
            }
            if (q.IsStandardMultiple())
            {
                var vm = map[q] as StandardMultipleViewModel;
                if (!vm.ValidateAndSave())
                    return false;
                continue;
            }
            if (q.IsYesNo())
            {
                var vm = map[q] as YesNoViewModel;
                if (!vm.ValidateAndSave())
                    return false;
                continue;
            }
            if (q.IsCheckbox())
            {
                var vm = map[q] as CheckboxViewModel;
                if (!vm.ValidateAndSave())
                    return false;
            }
        }
        return true;
    }
}
