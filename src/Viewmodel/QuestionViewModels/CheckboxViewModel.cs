/*
 * Turns a yes/no checkbox question into a saved answer. The constructor loads any earlier answer
 * into IsChecked, and ValidateAndSave writes the current state back to the shared PetitionAnswers.
 * The answer list is read by position: the first entry stands for YES and the second for NO, so it
 * needs at least two entries.
 */
using System;
using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Extensions.Logging;
using Constants = TalviBex.Model.Constants;

namespace TalviBex.Viewmodel.QuestionViewModels;

public class CheckboxViewModel : QuestionsViewModel
{
    private Question checkBoxQuestion;
    private List<Answer> Answers;
    private string _questionText;
    private bool _isChecked;

    public CheckboxViewModel(Question question, List<Answer> answers, PetitionAnswers SurveyAnswers) : base(null)
    {
        checkBoxQuestion = question;
        this.SurveyAnswers = SurveyAnswers;
        QuestionText = GetQuestionText(question);
        Answers = answers;
        PrefillAnswerIfAny();
    }

    public string QuestionText
    {
        get => _questionText;
        set => SetProperty(ref _questionText, value);
    }

    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }

    /// <summary>
    /// This never fails. An unchecked box is stored as NO rather than left empty, even for a
    /// required question.
    /// </summary>
    public bool ValidateAndSave()
    {
        var answer = new QuestionAnswer(checkBoxQuestion.Id);
        if (IsChecked)
        {
            Logger.CaptureMessage("Saving Checkbox answer YES for question " + checkBoxQuestion.Title,LogLevel.Information);
            answer.Answer = Answers[0].Id.ToString();
            answer.StringAnswer = "YES";
        }
        else
        {
            Logger.CaptureMessage("Saving Checkbox answer NO for question " + checkBoxQuestion.Title,LogLevel.Information);
            answer.Answer = Answers[1].Id.ToString();
            answer.StringAnswer = "NO";
        }
        SurveyAnswers.UpsertAnswer(answer);
        return true;
    }

    public void PrefillAnswerIfAny()
    {
        var answer = SurveyAnswers.GetAnswerForQuestion(checkBoxQuestion);
        if (answer != null)
        {
            Logger.CaptureMessage("Prefilling answer for question " + checkBoxQuestion.Text,LogLevel.Information);
            // Only a stored id equal to the first answer's id checks the box. Any other stored
            // value, including the NO id, leaves it unchecked.
            if (answer.Equals(Answers[0].Id.ToString()))
            {
                IsChecked = true;
            }
            else
            {
                IsChecked = false;
            }
        }
    }
}
