/*
 * Runs a petition survey one question at a time and hosts the view for the current step. Questions
 * holds the petition's non-magic questions and QuestionIndex points into it; an index one past the
 * end yields a null question, which is how the summary step is represented. For each question,
 * SetQuestion builds a per-type child viewmodel over the shared SurveyAnswers and exposes its view
 * through SelectedView. Next asks that child viewmodel to validate and save, and SetNextQuestion
 * then picks the following index by answer branch, question branch or serial order, passing over
 * restricted questions. Back walks the static VisitedQuestions path, which every instance shares,
 * and the menu adds autofill, subject search, marketing, text messages, cancel, log sending and
 * logout.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows.Input;
using TalviBex.Model;
using Microsoft.Extensions.Logging;
using TalviBex.Utils.Restrictions;
using TalviBex.View.QuestionViews;
using CreditCardPaymentPage = TalviBex.View.CreditCardPaymentPage;
using QuestionsPage = TalviBex.View.QuestionsPage;

namespace TalviBex.Viewmodel;

/// <summary>
/// Derived classes can replace the survey behaviour through the virtual members: OnAppearing,
/// onNextClicked, OnSkipClicked, OnMenuClicked, OnAutoFillClicked and AutoFillFromSubject. Every
/// other step runs from the private helpers below.
/// </summary>
public class QuestionsViewModel : CoreViewModel
{

    /// <summary>
    /// This field is non-null only while the subject search popup is open. onBackClicked checks it
    /// so that Back closes the popup instead of leaving the question.
    /// </summary>
    ContactInfoAutofillSearchPopup searchPopup;
    
    /// <summary>
    /// The field keeps the send-logs popup alive until its Ok handler runs, and that handler closes
    /// the popup and clears the field.
    /// </summary>
    SendLogsPopup sendLogPopup;
    #region Command Objects

    /// <summary>
    /// NextCommand is also handed to the contact info view, to FreeFormSingleLine questions and to
    /// screen questions, so those views can trigger the same validation and advance path.
    /// </summary>
    public ICommand NextCommand { get; }
    public ICommand BackCommand { get; }
    public ICommand SkipCommand { get; }
    public ICommand MenuCommand { get; }
    public ICommand AutoFillCommand { get; }
    /// <summary>
    /// Only the PetitionAnswers constructor assigns MarketingCommand, so it stays null on instances
    /// built with the Question constructor.
    /// </summary>
    public ICommand MarketingCommand { get; }

    #endregion

    #region Prototype code

    /// <summary>
    /// QuestionIndex is a position in this list, and SetNextQuestion maps branch ids to positions
    /// with Find and IndexOf.
    /// </summary>
    public List<Question> Questions
    {
        get => questions;
        set { SetProperty(ref questions, value); }
    }

    /// <summary>
    /// SurveyAnswers is the single answers object handed to every child viewmodel. They write their
    /// answers into it, and SetNextQuestion, the summary and the back path read or remove them
    /// again.
    /// </summary>
    public PetitionAnswers SurveyAnswers
    {
        get => surveyAnswers;
        set => SetProperty(ref surveyAnswers, value);
    }

    public bool IsQuestionView
    {
        get => isQuestionView;
        set => SetProperty(ref isQuestionView, value);
    }

    /// <summary>
    /// Only the Question constructor sets this. ResumeAtSourceQuestion uses it as the question to
    /// return to after the payment page.
    /// </summary>
    public Question SourceQuestion { get; set; }
    public Page CurrentPage { get; set; }

    /// <summary>
    /// Fired off when there is a new current page for the viewmodel
    /// </summary>
    public event Action PageChanged;

    /// <summary>
    /// This is the starting title. SetQuestion replaces it with the question's possibly translated
    /// title, or with "Summary".
    /// </summary>
    private string _titleText = "Questions";
    /// <summary>
    /// The valid range is 0 to Questions.Count - 1, and Count itself means the summary. For
    /// example, with 5 questions, index 5 makes GetCurrentQuestion return null. A value of -1 can
    /// arise when ResumeAtQuestion gets an unknown question.
    /// </summary>
    private int QuestionIndex = 0;
    private List<Question> questions = new List<Question>();
    private bool isQuestionView = true;
    /// <summary>
    /// Each SetQuestion resets this flag, and it is set to true only for donation questions.
    /// </summary>
    private bool canSkipPage = false;
    /// <summary>
    /// This flag becomes true only on the contact info page, when the petition allows contact
    /// autofill and has no marketing materials. OnAutoFillClicked does nothing otherwise.
    /// </summary>
    private bool canAutoFillPage = false;

    public bool CanSkipPage
    {
        get
        {
            return canSkipPage;
        }

        set => SetProperty(ref canSkipPage, value);
    }

    public bool CanAutoFillPage
    {
        get => canAutoFillPage;
        set => SetProperty(ref canAutoFillPage, value);
    }

    /// <summary>
    /// onNextClicked and OnAppearing also check the runtime type of this view to tell whether the
    /// summary is on screen while the current question is null.
    /// </summary>
    private ContentView selectedView;
    /// <summary>
    /// The caller must assign this field before back, resume or menu actions run, because those
    /// push and pop pages through it.
    /// </summary>
    public INavigation Navigation;

    #endregion

    #region Viewmodel Bindings

    private PetitionAnswers surveyAnswers;
    /// <summary>
    /// There is one backing field per question type. Each holds the child viewmodel that
    /// SetQuestion created for the latest question of that type. onNextClicked and
    /// RouteAutoFillFromSubjectToViewModel pick the field that matches the current question's type,
    /// so they rely on SetQuestion having run for that question.
    /// </summary>
    private ContactInfoViewModel _contactInfoViewModel = null;

    private ContactInfoViewModel contactInfoViewModel
    {
        get
        {
            return _contactInfoViewModel;
        }

        set => SetProperty(ref _contactInfoViewModel, value);
    }

    private SubmitViewModel _submitViewModel = null;

    public SubmitViewModel submitViewModel
    {
        get
        {
            return _submitViewModel;
        }

        set => SetProperty(ref _submitViewModel, value);
    }

    /// <summary>
    /// SetQuestion rebuilds this object every time the summary is shown. onNextClicked forwards
    /// Next to it while the summary view is on screen.
    /// </summary>
    SummaryViewModel summaryViewModel;

    public SummaryViewModel SummaryViewModel
    {
        get => summaryViewModel;
        set => SetProperty(ref summaryViewModel, value);
    }
    
    private Viewmodel.QuestionViewModels.SingleLineViewModel _singleLineViewModel = null;

    private Viewmodel.QuestionViewModels.SingleLineViewModel singleLineViewModel
    {
        get
        {
            return _singleLineViewModel;
        }

        set => SetProperty(ref _singleLineViewModel, value);
    }

    private Viewmodel.QuestionViewModels.StandardQuestionViewModel _standardQuestionViewModel = null;

    private Viewmodel.QuestionViewModels.StandardQuestionViewModel standardQuestionViewModel
    {
        get
        {
            return _standardQuestionViewModel;
        }

        set => SetProperty(ref _standardQuestionViewModel, value);
    }

    private Viewmodel.QuestionViewModels.StandardOtherViewModel _standardOtherViewModel = null;

    private Viewmodel.QuestionViewModels.StandardOtherViewModel standardOtherViewModel
    {
        get
        {
            return _standardOtherViewModel;
        }

        set => SetProperty(ref _standardOtherViewModel, value);
    }

    private Viewmodel.QuestionViewModels.MultiLineViewModel _multiLineViewModel = null;

    private Viewmodel.QuestionViewModels.MultiLineViewModel multiLineViewModel
    {
        get
        {
            return _multiLineViewModel;
        }

        set => SetProperty(ref _multiLineViewModel, value);
    }

    private Viewmodel.QuestionViewModels.CheckboxViewModel _checkboxViewModel = null;

    private Viewmodel.QuestionViewModels.CheckboxViewModel checkboxViewModel
    {
        get
        {
            return _checkboxViewModel;
        }

        set => SetProperty(ref _checkboxViewModel, value);
    }

    private Viewmodel.QuestionViewModels.DateViewModel _dateViewModel = null;

    private Viewmodel.QuestionViewModels.DateViewModel dateViewModel
    {
        get
        {
            return _dateViewModel;
        }

        set => SetProperty(ref _dateViewModel, value);
    }

    private Viewmodel.QuestionViewModels.QueuecardViewModel _queuecardViewModel = null;

    private Viewmodel.QuestionViewModels.QueuecardViewModel queuecardViewModel
    {
        get
        {
            return _queuecardViewModel;
        }

        set => SetProperty(ref _queuecardViewModel, value);
    }

    private Viewmodel.QuestionViewModels.SignatureViewModel _signatureViewModel = null;

    private Viewmodel.QuestionViewModels.SignatureViewModel signatureViewModel
    {
        get
        {
            return _signatureViewModel;
        }

        set => SetProperty(ref _signatureViewModel, value);
    }

    private Viewmodel.QuestionViewModels.PdfViewModel _pdfViewModel = null;

    private Viewmodel.QuestionViewModels.PdfViewModel pdfViewModel
    {
        get
        {
            return _pdfViewModel;
        }

        set => SetProperty(ref _pdfViewModel, value);
    }

    private Viewmodel.QuestionViewModels.PictureViewModel _pictureViewModel = null;

    private Viewmodel.QuestionViewModels.PictureViewModel pictureViewModel
    {
        get
        {
            return _pictureViewModel;
        }

        set => SetProperty(ref _pictureViewModel, value);
    }

    private Viewmodel.QuestionViewModels.StandardMultipleViewModel _standardMultipleViewModel = null;

    private Viewmodel.QuestionViewModels.StandardMultipleViewModel standardMultipleViewModel
    {
        get
        {
            return _standardMultipleViewModel;
        }

        set => SetProperty(ref _standardMultipleViewModel, value);
    }

    private Viewmodel.QuestionViewModels.LanguageViewModel _languageViewModel = null;

    private Viewmodel.QuestionViewModels.LanguageViewModel languageViewModel
    {
        get
        {
            return _languageViewModel;
        }

        set => SetProperty(ref _languageViewModel, value);
    }

    private Viewmodel.QuestionViewModels.DonationViewModel _donationViewModel = null;

    private Viewmodel.QuestionViewModels.DonationViewModel donationViewModel
    {
        get
        {
            return _donationViewModel;
        }

        set => SetProperty(ref _donationViewModel, value);
    }

    private Viewmodel.QuestionViewModels.YesNoViewModel _yesNoViewModel = null;

    private Viewmodel.QuestionViewModels.YesNoViewModel yesNoViewModel
    {
        get
        {
            return _yesNoViewModel;
        }

        set => SetProperty(ref _yesNoViewModel, value);
    }

    private Viewmodel.QuestionViewModels.ScreenViewModel _screenViewModel = null;

    private Viewmodel.QuestionViewModels.ScreenViewModel screenViewModel
    {
        get
        {
            return _screenViewModel;
        }

        set => SetProperty(ref _screenViewModel, value);
    }

    /// <summary>
    /// These flags are kept as the strings "true" and "false" rather than as bools. SetCustomLogo
    /// always sets them as an opposite pair, so exactly one of the default and custom logos is
    /// enabled.
    /// </summary>
    private string _logoEnabled = "true";
    private string _customLogoEnabled = "false";

    public string LogoEnabled
    {
        get => _logoEnabled;
        set => SetProperty(ref _logoEnabled, value);
    }

    public string CustomLogoEnabled
    {
        get
        {
            return _customLogoEnabled;
        }
        set => SetProperty(ref _customLogoEnabled, value);
    }

    private ImageSource _customLogoUrl;

    public ImageSource CustomLogoUrl
    {
        get => _customLogoUrl;
        set => SetProperty(ref _customLogoUrl, value);
    }

    /// <summary>
    /// SetQuestion recomputes this flag for every page, and it is false on the summary and on
    /// donation pages. The constructor then overwrites it with the petition-level flag once the
    /// first page is shown.
    /// </summary>
    private bool isMarketingAvailable;

    public bool IsMarketingAvailable
    {
        get => isMarketingAvailable;
        set => SetProperty(ref isMarketingAvailable, value);
    }

    #endregion

    /// <summary>
    /// The HTML is rebuilt on every read and the title is HTML-encoded, so a title such as "A &amp;
    /// B" is rendered as "A &amp;amp; B" instead of being parsed as markup.
    /// </summary>
    public HtmlWebViewSource TitleSource => new HtmlWebViewSource { Html = $"<html><body><h1>{HttpUtility.HtmlEncode(TitleText)}</h1></body></html>" };

    public string TitleText
    {
        get => _titleText;
        set
        {
            // TitleSource is computed from the title and has no backing field, so this setter
            // raises its change notification by hand after storing the new title.
            SetProperty(ref _titleText, value);
            OnPropertyChanged("TitleSource");
        }
    }

    public ContentView SelectedView
    {
        get
        {
            return selectedView;
        }

        set => SetProperty(ref selectedView, value);
    }

    /// <summary>
    /// The list is static, so every instance shares one path of shown questions, kept in visit
    /// order. It can end with a null entry that stands for the summary. The constructor clears it
    /// unless told otherwise, and SetPreviousQuestion pops from its end.
    /// </summary>
    private static List<Question> VisitedQuestions = new List<Question>();

    /// <summary>
    /// This constructor only loads the question list, records the question to resume at and wires
    /// the commands. It does not set SurveyAnswers, does not show a question and leaves
    /// MarketingCommand null. The resume methods are what use an instance built this way.
    /// </summary>
    public QuestionsViewModel(Question currentQuestion = null)
    {
        // When GlobalPetition is null, an empty list is used, so GetCurrentQuestion returns null
        // instead of throwing.
        Questions = GlobalPetition?.GetNonMagicQuestions() ?? new List<Question>();
        SourceQuestion = currentQuestion;

        NextCommand = new Command(async () => await onNextClicked());
        BackCommand = new Command(() => onBackClicked());
        SkipCommand = new Command(() => OnSkipClicked());
        MenuCommand = new Command(() => OnMenuClicked());
        AutoFillCommand = new Command(async () => OnAutoFillClicked());
    }

    /// <summary>
    /// The steps run in order: wire commands, optionally reset the shared path, load questions,
    /// attach the answers, move past leading contact-info questions, show the first available
    /// question, set the logo and marketing flag, optionally prefill from the subject, and clear
    /// stored PDF signatures.
    /// </summary>
    public QuestionsViewModel(PetitionAnswers petitionAnswers, bool shouldClearVisitedQuestions = true, bool isSubjectLookup = false)
    {
        NextCommand = new Command(async () => await onNextClicked());
        BackCommand = new Command(() => onBackClicked());
        SkipCommand = new Command(() => OnSkipClicked());
        MenuCommand = new Command(() => OnMenuClicked());
        AutoFillCommand = new Command(async () => OnAutoFillClicked());
        MarketingCommand = new Command(async () => OnMarketingClicked());

        // Passing false keeps the path recorded by another instance, so Back can still return to
        // questions that instance showed.
        if (shouldClearVisitedQuestions)
        {
            VisitedQuestions.Clear();
        }

        // Unlike the other constructor, this one reads GlobalPetition directly, so the petition
        // must already be set.
        Questions = GlobalPetition.GetNonMagicQuestions();

        // The petition's id is stamped onto the answers object so that the answers are tied to
        // this petition.
        petitionAnswers.Id = GlobalPetition.Id;
        SurveyAnswers = petitionAnswers;

        // Skip past a contact info question, if we find one. It's treated specially.
        while (GetCurrentQuestion()?.IsContactInfoQuestion() ?? false)
        {
            // The loop advances past every leading question for which IsContactInfoQuestion is
            // true. For example, if questions 0 and 1 both match, the index ends at 2. If all
            // questions match, the index reaches Count, GetCurrentQuestion returns null and the
            // loop stops.
            QuestionIndex++;
        }

        // When the first question is not available, SetNextQuestion is called with skipped set to
        // true. That ignores the question's own branch, but answer branching still applies, and
        // the call keeps advancing until an available question or the summary is shown.
        if (RestrictionEvaluator.IsRestrictedQuestionAvailable(GetCurrentQuestion(), GlobalPetition, surveyAnswers))
        {
            SetQuestion(GetCurrentQuestion());
        }
        else
        {
            // Find the next question that isn't restricted
            SetNextQuestion(GetCurrentQuestion(), true);
        }
        // The logo comes from the "petition" global property, not from GlobalPetition.
        // SetCustomLogo reads it without a null check, so that property must hold a Petition.
        SetCustomLogo(GetGlobalProperty("petition") as Petition);

        // This runs after SetQuestion, so it replaces the page-level value with the petition-wide
        // flag for the first page shown.
        IsMarketingAvailable = GlobalPetition.HasMarketingMaterialsAvailable;

        if (isSubjectLookup)
        {
             // This routes the looked-up subject to the child viewmodel of whichever question was
             // just shown. Only standard, screen and contact info questions are filled; other
             // types just log.
             RouteAutoFillFromSubjectToViewModel(petitionAnswers.Subject);
        }
        // Clear the signatures of a partially done PDF
        RemoveGlobalProperty("$SIGNATURE1");
        // The four numbered signature properties are removed so that a new survey does not reuse
        // signatures from a PDF that was only partly completed.
        RemoveGlobalProperty("$SIGNATURE2");
        RemoveGlobalProperty("$SIGNATURE3");
        RemoveGlobalProperty("$SIGNATURE4");
    }
    /// <summary>
    /// This returns null for any index outside 0 to Count - 1. Callers treat that null as the
    /// summary step or the end of the list.
    /// </summary>
    public Question GetCurrentQuestion()
    {
        if (QuestionIndex < 0 || QuestionIndex > Questions.Count - 1)
        {
            return null;
        }
        return Questions[QuestionIndex];
    }

    /// <summary>
    /// The method returns early when there is no SourceQuestion. Otherwise it needs at least three
    /// pages on the navigation stack, because it reads the top three entries, and it handles only a
    /// CreditCardPaymentPage on top with a QuestionsPage directly beneath it.
    /// </summary>
    public async void ResumeAtSourceQuestion()
    {
        if (SourceQuestion == null)
        {
            // Doesn't have a source question, don't navigate
            return;
        }

        // The page below the current one is named firstPage and the one below that is named
        // secondPage; only firstPage is checked.
        var stack = Navigation.NavigationStack;
        var stackCount = stack.Count;
        var currentPage = stack[stackCount-1];
        var firstPage = stack[stackCount-2];
        var secondPage = stack[stackCount-3];
        // With the payment page on top, it is popped without animation, and the QuestionsPage
        // beneath then resumes at SourceQuestion through its own viewmodel.
        if (currentPage is CreditCardPaymentPage)
        {
            var questionsPage = firstPage as QuestionsPage;
            if (questionsPage == null)
            {
                throw new ArgumentOutOfRangeException("QuestionsPage", "Expected a questions page to be found two pages back");
            }
            
            // Remove the current page
            await Navigation.PopAsync(false);

            // Change the viewmodel back a question
            questionsPage.ViewModel.ResumeAtQuestion(SourceQuestion);
            return;
        }


        // Any other page on top of the stack is rejected with an ArgumentException, so no
        // navigation happens.
        throw new ArgumentException("Unable to resume at the source question due to encountering an unsupported page flow");
    }

    /// <summary>
    /// A new QuestionsPage bound to this same viewmodel is pushed, and then the page that is now
    /// second from the top is removed, so the back stack holds one questions page. The index is
    /// then moved to the given question and on past it.
    /// </summary>
    public async void ResumeAtQuestion(Question question)
    {
        try
        {
            // Navigate to a new instance of the questions view, using the provided question
            await Navigation.PushAsync(new QuestionsPage(this));

            // Remove the old page from the backstack
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            // The question is matched by Id. FindIndex returns -1 when it is absent, and
            // SetNextQuestion's serial step would then raise the index to 0.
            QuestionIndex = Questions.FindIndex(x => x.Id == question.Id);

            // Passing false keeps the question's own branch active. As a result, the user lands on
            // the question that follows the given one according to its recorded answer or branch,
            // not on the given question itself.
            SetNextQuestion(question, false);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Perform any setup necessary on a page for when it appears on the stack
    /// </summary>
    public virtual void OnAppearing()
    {
        // Handle a case in which we surpass the last question in the next question method.
        // This basically indicates the last page going to the summary page.
        // QuestionIndex should never be greater than the max count - 1, pull it back if that happens,
        // unless the summary is still on screen (back from the submit page): its Next goes on from it.
        if (QuestionIndex > Questions.Count - 1 && SelectedView is not View.QuestionViews.SummaryView)
        {
            // For example, with 5 questions and an index of 5 left over from reaching the summary,
            // the index drops back to 4, the last real question.
            QuestionIndex--;
            // The path holds each entry only once, so at most one null is recorded for the
            // summary, and Remove(null) drops it. Last() throws if the path is empty.
            if (VisitedQuestions.Last() == null)
            {
                VisitedQuestions.Remove(null);
            }
        }
    }

    /// <summary>
    /// Shows the view for a question and records it on the visited path. A null question means the
    /// survey is done, and the summary is shown; its Next pushes the submit page.
    /// </summary>
    public void SetQuestion(Question question)
    {
        // Track the question we just visited
        if (!VisitedQuestions.Contains(question))
        {
            // Because of the Contains check, a question reached again by branching keeps its first
            // position and is not appended. Back then returns to whatever entry is last.
            VisitedQuestions.Add(question);
        }

        // A null question means the index has run past the end, so the summary is shown instead of
        // a question view.
        if (question == null)
        {

            
            TalviBex.Utils.Logger.CaptureMessage("Moving to summary screen", LogLevel.Information);
            TitleText = "Summary";
            CanSkipPage = false;
            CanAutoFillPage = false;
            // The summary page offers no skip, no autofill and no marketing.
            IsMarketingAvailable = false;
            // A new SummaryViewModel is built from the shared answers each time, so it always sees
            // the latest answers.
            SummaryViewModel = new SummaryViewModel(SurveyAnswers);
            // The summary view is built around the new SummaryViewModel, which onNextClicked later
            // calls.
            SelectedView = new View.QuestionViews.SummaryView(SummaryViewModel);
        }
        else
        {
            // By default, we don't want these controls displaying
            CanSkipPage = false;
            // Both flags are reset before each question so that a previous page's skip or autofill
            // state does not carry over. Only the donation and contact info branches turn them on
            // again.
            CanAutoFillPage = false;

            // The checks run in a fixed order and the first match wins. If no check matches,
            // TitleText and SelectedView keep the previous page's values, although the flags have
            // still been reset.
            if (question.IsContactInfo())
            {
                TitleText = "Contact Info";
                contactInfoViewModel = new ContactInfoViewModel(SurveyAnswers);
                SelectedView = new View.ContactInfoView(contactInfoViewModel, NextCommand);

                // Check if the contact info question has the appropriate settings for autofilling
                CanAutoFillPage = GlobalPetition.IsAutofillContactInfoAvailable && !GlobalPetition.HasMarketingMaterialsAvailable;
            }
            else if (question.IsSingleLine())
            {
                TitleText = GetQuestionTitle(question);
                singleLineViewModel = new Viewmodel.QuestionViewModels.SingleLineViewModel(question, SurveyAnswers);
                // Only the exact type string "FreeFormSingleLine" gets the Go return key and
                // NextCommand, so pressing return on the keyboard advances the survey.
                if (question.Type == "FreeFormSingleLine")
                {
                    singleLineViewModel.ReturnLastOne = ReturnType.Go;
                    singleLineViewModel.NextCommand = NextCommand;
                }
                SelectedView = new View.QuestionViews.SingleLineView(singleLineViewModel);
            }
            else if (question.IsStandard())
            {
                TitleText = GetQuestionTitle(question);
                // GetAnswersForQuestion returns the Spanish answer list when the survey language
                // is Spanish, and the petition's answers otherwise.
                var answers = GetAnswersForQuestion(question);
                standardQuestionViewModel = new Viewmodel.QuestionViewModels.StandardQuestionViewModel(question, answers, SurveyAnswers, false);

                SelectedView = new View.QuestionViews.StandardQuestionView(standardQuestionViewModel);
            }
            else if (question.IsMultiLine())
            {
                TitleText = GetQuestionTitle(question);
                multiLineViewModel = new Viewmodel.QuestionViewModels.MultiLineViewModel(question, SurveyAnswers);

                SelectedView = new View.QuestionViews.MultiLineView(multiLineViewModel);
            }
            else if (question.IsCheckbox())
            {
                TitleText = GetQuestionTitle(question);
                var answers = GetAnswersForQuestion(question);

                checkboxViewModel = new Viewmodel.QuestionViewModels.CheckboxViewModel(question, answers, SurveyAnswers);

                SelectedView = new View.CheckboxView(checkboxViewModel);
            }
            else if (question.IsDate())
            {
                TitleText = GetQuestionTitle(question);
                var answers = GetAnswersForQuestion(question);

                dateViewModel = new QuestionViewModels.DateViewModel(question, answers, SurveyAnswers);

                SelectedView = new View.QuestionViews.DateView(dateViewModel);
            }
            else if (question.IsQueuecard())
            {
                TitleText = GetQuestionTitle(question);
                // The queuecard receives the first petition answer whose Question equals this
                // question's id, untranslated, or null when there is none.
                var answer = GlobalPetition.Answers.Find(ans => ans.Question == question.Id);

                queuecardViewModel = new Viewmodel.QuestionViewModels.QueuecardViewModel(question, answer, SurveyAnswers);
                SelectedView = new View.QuestionViews.QueuecardView(queuecardViewModel);
            }
            else if (question.IsSignature())
            {
                TitleText = GetQuestionTitle(question);
                signatureViewModel = new Viewmodel.QuestionViewModels.SignatureViewModel(question, SurveyAnswers);

                SelectedView = new View.QuestionViews.SignatureView(signatureViewModel);
            }
            else if (question.IsPDF())
            {
                TitleText = GetQuestionTitle(question);
                // The PDF viewmodel is built from the answers only and is not given the question.
                pdfViewModel = new Viewmodel.QuestionViewModels.PdfViewModel(SurveyAnswers);

                SelectedView = new View.QuestionViews.PdfView(pdfViewModel);
            }
            else if (question.IsPicture())
            {
                TitleText = GetQuestionTitle(question);
                pictureViewModel = new Viewmodel.QuestionViewModels.PictureViewModel(question, SurveyAnswers);

                SelectedView = new View.QuestionViews.PictureView(pictureViewModel);
            }
            else if (question.IsStandardMultiple())
            {
                TitleText = GetQuestionTitle(question);
                var answers = GetAnswersForQuestion(question);
                standardMultipleViewModel = new Viewmodel.QuestionViewModels.StandardMultipleViewModel(question, answers, SurveyAnswers);

                SelectedView = new View.QuestionViews.StandardMultipleView(standardMultipleViewModel);
            }
            else if (question.IsLanguage())
            {
                TitleText = GetQuestionTitle(question);
                // Language questions always take the petition's untranslated answer list, whatever
                // the current survey language.
                var answers = GlobalPetition.GetAnswers(question);
                languageViewModel = new Viewmodel.QuestionViewModels.LanguageViewModel(question, answers, SurveyAnswers);

                SelectedView = new View.QuestionViews.LanguageQuestionView(languageViewModel);
            }
            else if (question.IsDonation())
            {
                TitleText = GetQuestionTitle(question);

                donationViewModel = new Viewmodel.QuestionViewModels.DonationViewModel(question, SurveyAnswers);
                SelectedView = new View.DonationView(donationViewModel);
                // Donation is the only question type that can be skipped. OnSkipClicked then runs
                // the donation viewmodel's own skip step.
                CanSkipPage = true;
            }
            else if (question.IsYesNo())
            {
                TitleText = GetQuestionTitle(question);
                var answers = GetAnswersForQuestion(question);

                yesNoViewModel = new Viewmodel.QuestionViewModels.YesNoViewModel(question, answers, SurveyAnswers);

                SelectedView = new View.QuestionViews.YesNoView(yesNoViewModel);
            }
            else if (question.IsScreen())
            {
                TitleText = GetQuestionTitle(question);
                // The screen's child questions are shown together, and the screen view receives
                // NextCommand so it can advance the survey itself.
                var screenQuestions = GlobalPetition.GetScreenQuestionsForQuestion(question);

                screenViewModel = new Viewmodel.QuestionViewModels.ScreenViewModel(screenQuestions, SurveyAnswers, NextCommand);

                SelectedView = new View.QuestionViews.ScreenView(screenViewModel);
            }
            else if (question.IsStandardOther())
            {
                TitleText = GetQuestionTitle(question);
                var answers = GetAnswersForQuestion(question);
                standardOtherViewModel = new Viewmodel.QuestionViewModels.StandardOtherViewModel(question, answers, SurveyAnswers, false);

                SelectedView = new View.QuestionViews.StandardOtherQuestionView(standardOtherViewModel);
            }

            // Marketing is offered only on pages that cannot be skipped, so donation pages never
            // show it even when the petition has marketing materials.
            IsMarketingAvailable = !CanSkipPage && GlobalPetition.HasMarketingMaterialsAvailable;
        }

        // PageChanged is raised after every change, including the move to the summary, so the host
        // page can refresh.
        PageChanged?.Invoke();
    }

    public async void onBackClicked()
    {
        // While the subject search popup is open, Back only closes that popup and the current
        // question stays in place.
        if (searchPopup != null)
        {
            searchPopup.ClosePage();
            searchPopup = null;
            return;
        }
        TalviBex.Utils.Logger.CaptureMessage("Back button clicked on survey", LogLevel.Information);

        // Otherwise control goes to SetPreviousQuestion, which removes answers and moves one step
        // back along the shared path.
        SetPreviousQuestion();
    }

    /// <summary>
    /// The current question's type selects the child viewmodel whose validation must pass; each
    /// check mirrors the order used in SetQuestion. Only a passing check advances. Failed
    /// validation leaves the page as it is, and the child viewmodel reports the problem.
    /// </summary>
    public virtual async Task onNextClicked()
    {
        // IsBusy stays true while any awaited validation runs and is cleared at the end of this
        // method on every path except the summary path.
        IsBusy = true;

        // Check the type. Go through if-else blocks to validate
        var question = GetCurrentQuestion();

        TalviBex.Utils.Logger.CaptureMessage($"Next Clicked on Question {question?.Title}", LogLevel.Information);
        TalviBex.Utils.Logger.CaptureMessage($"OnNext Clicked on Question {question?.Title}", LogLevel.Information);

        if (question == null)
        {
            // On the summary, Next is forwarded to SummaryViewModel, and the method returns before
            // the IsBusy reset at the end.
            if (SelectedView is View.QuestionViews.SummaryView)
            {
                // Final question, summary
                await summaryViewModel.onNextClicked();

                return;
            }

            // A null question without the summary view just logs and stops, with nothing advanced.
            TalviBex.Utils.Logger.CaptureMessage($"Found a null question that wasn't the summary view!", LogLevel.Information);
            IsBusy = false;
            return;
        }

        // Contact info validation is awaited, like the date and PDF checks below. The other types
        // validate synchronously.
        if (question.IsContactInfo())
        {
            if (await contactInfoViewModel.ValidateContactInfo())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }
        else if (question.IsSingleLine())
        {
            if (singleLineViewModel.ValidateAndSave())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }
        else if (question.IsStandard())
        {
            if (standardQuestionViewModel.ValidateAndSave())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }
        else if (question.IsMultiLine())
        {
            if (multiLineViewModel.ValidateAndSave())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }
        else if (question.IsCheckbox())
        {
            if (checkboxViewModel.ValidateAndSave())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }
        else if (question.IsDate())
        {
            if (await dateViewModel.ValidateAndSave())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }
        else if (question.IsQueuecard())
        {
            // Queuecards have no input to validate, so Next always advances.
            TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is rendered. Going to next question", LogLevel.Information);

            SetNextQuestion(question);
        }
        else if (question.IsSignature())
        {
            if (signatureViewModel.ValidateAndSave())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }
        else if (question.IsPDF())
        {
            if (await pdfViewModel.ValidatePdf())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }
        else if (question.IsPicture())
        {
            // Picture questions also advance without a validation call.
            TalviBex.Utils.Logger.CaptureMessage($"Next selected on picture.", LogLevel.Information);
            TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);

            SetNextQuestion(question);
        }
        else if (question.IsStandardMultiple())
        {
            if (standardMultipleViewModel.ValidateAndSave())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }
        else if (question.IsLanguage())
        {
            if (languageViewModel.ValidateAndSave())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }
        else if (question.IsDonation())
        {
            // The donation check returns a nullable bool with three meanings. False means the
            // input is valid and this flow advances. True means a donation was made and the
            // donation code navigates on its own. Null means validation failed and nothing moves.
            var result = donationViewModel.ValidateDonationInfo();

            // The comparison with false is false for both true and null, so those two cases fall
            // through to the branches below.
            if (result == false)
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated and navigation is unhandled. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
            else if (result.GetValueOrDefault())
            {
                // The donation was made, which handles its own navigation
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated and handles its own navigation outside of the questions flow. Ignoring question model-view navigation", LogLevel.Information);
            }
            else
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} failed validation. Ignoring navigation options", LogLevel.Information);
            }
        }
        else if (question.IsYesNo())
        {
            if (yesNoViewModel.ValidateAndSave())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }
        else if (question.IsScreen())
        {
            if (screenViewModel.ValidateAndSave())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }
        else if (question.IsStandardOther())
        {
            if (standardOtherViewModel.ValidateAndSave())
            {
                TalviBex.Utils.Logger.CaptureMessage($"{question.Title} is validated. Going to next question", LogLevel.Information);
                SetNextQuestion(question);
            }
        }

        // This reset runs after every type branch, whether validation passed or failed.
        IsBusy = false;
    }

    protected virtual void OnSkipClicked()
    {
        // The skip button is enabled only on donation pages, so the current question is expected
        // to be a donation. A null question would throw on the next call.
        var question = GetCurrentQuestion();

        // Do necessary work for skipping a donation page
        if (question.IsDonation())
        {
            // The donation viewmodel's own skip step runs before the survey moves on.
            _donationViewModel.OnSkipClicked();
        }

        // Passing false means a skip still honours the question's own branch, and answer branching
        // is still checked first.
        SetNextQuestion(question, false);
    }

    protected virtual async void OnMenuClicked()
    {
        // With no current question, as on the summary, only an alert is shown.
        var question = GetCurrentQuestion();

        if (question == null)
        {
            await displayAlert(string.Empty, "No menu items are available");
            return;
        }

        // Track if a given menu has items, because if it doesn't we don't want to show an empty popup
        List<string> menuSelections = new List<string>();

        // On the contact info page, Autofill is offered only when the petition allows it. On every
        // other question, Subject Search is offered instead.
        if (question.IsContactInfo())
        {
            if (GlobalPetition.IsAutofillContactInfoAvailable)
            {
                menuSelections.Add("Autofill");
            }
        }
        else
        {
            // Prevent subject search when at the contact info page
            menuSelections.Add("Subject Search");
        }

        // Marketing appears in the menu whenever the petition has materials, even on pages where
        // the marketing button is hidden.
        if (GlobalPetition.HasMarketingMaterialsAvailable)
        {
            menuSelections.Add("Marketing");
        }

        // These four entries are always added, so the list is never empty when the action sheet is
        // built.
        menuSelections.Add("Message");
        menuSelections.Add("Cancel Survey");
        menuSelections.Add("Send Logs");
        menuSelections.Add("Logout");

        if (menuSelections.Any())
        {
            // The action sheet returns the label the user picked, and that label is compared with
            // the strings below. Renaming a menu entry therefore means changing both places.
            var selection = await displayActionSheet(string.Empty, "Cancel", null, menuSelections.ToArray());

            if (selection == "Autofill")
            {
                try
                {
                    // The Autofill entry exists only on the contact info page, and SetQuestion
                    // creates contactInfoViewModel when that page is shown. Exceptions here are
                    // logged, not rethrown.
                    await contactInfoViewModel.OnAutoFillClicked();
                }
                catch (Exception e)
                {
                    TalviBex.Utils.Logger.CaptureException(e, "Encountered exception during contact info autofill");
                }
            }
            else if (selection == "Marketing")
            {

                try
                {
                    await OnMarketingClicked();
                }
                catch (Exception e)
                {
                    TalviBex.Utils.Logger.CaptureException(e, "Encountered exception during marketing display");
                }
            }
            else if (selection == "Subject Search")
            {
                
                    try
                    {
                        // The popup is created with the petition and the current title and then
                        // stored in searchPopup, so Back can close it while it is open.
                        searchPopup = new ContactInfoAutofillSearchPopup(GlobalPetition, TitleText);
                        // When a subject is picked, the handler closes the popup, prefills the
                        // current question from that subject, and clears the field.
                        searchPopup.ItemSelected += async (subject) =>
                        {
                            searchPopup.ClosePage();
                            await RouteAutoFillFromSubjectToViewModel(subject);
                            searchPopup = null;
                        };
                    searchPopup.Show(true);
                }

                catch (Exception e)
                    {
                        TalviBex.Utils.Logger.CaptureException(e, "Encountered exception during subject search");
                    }
            }
            else if (selection == "Message")
            {
                try
                {
                    // The user picks one of the subject's available phone numbers. A blank result,
                    // as when the sheet is dismissed, does nothing.
                    var chosenNumber = await displayActionSheet("Choose a number:", null, null, SurveyAnswers.Subject.GetAvailablePhoneNumbers().ToArray());
                    if (string.IsNullOrWhiteSpace(chosenNumber) == false)
                    {
                        TalviBex.Utils.Logger.CaptureMessage($"Chosen number for Text messaging : {chosenNumber}", LogLevel.Information);
                        // The conversation for the petition and the chosen number is fetched,
                        // preprocessed with that number, and shown in a pushed message page. Any
                        // failure is logged instead of shown.
                        var messageRequest = new ChatMessageRequest(GlobalPetition.Id, chosenNumber, "");
                        var messages = await GrassrootsRestClient.GetTextMessages(messageRequest);
                        messages.PreprocessMessages(chosenNumber);
                        await Navigation.PushAsync(new View.TextMessagePopup(new TextMessagePopupViewModel(messages.Messages, chosenNumber)));
                    }

                }
                catch (Exception e)
                {
                    TalviBex.Utils.Logger.CaptureException(e, "Encountered exception during text message display");
                }

            }

            else if (selection == "Cancel Survey")
            {
                // Cancel Survey pops the questions page without confirmation, and the answers
                // given so far are not submitted.
                await Navigation.PopAsync();
            }
            else if (selection == "Send Logs")
            {
                // Logs are sent only when the device reports full internet access. Otherwise the
                // user is told that access is required.
                if (IsInternetAvailable())
                {
                    try
                    {
                        sendLogPopup = new SendLogsPopup(GlobalPetition);
                        // The handler receives whether sending succeeded. It closes and clears the
                        // popup first and then shows the matching alert.
                        sendLogPopup.Ok += async (Ok) =>
                        {
                            await sendLogPopup.ClosePage();
                            sendLogPopup = null;
                            if (Ok)
                            {
                                await displayAlert("Logs sent", "Logs sent successfully.");
                            }
                            else
                            {
                                await displayAlert("Logs sent", "Error while sending logs.");
                            }
                        };
                        sendLogPopup.Show(true);
                    }
                    catch (Exception e)
                    {
                        TalviBex.Utils.Logger.CaptureException(e, "Encountered exception during Send log files via email");
                    }
                }                
                else
                {
                    await displayAlert("Notification", "Internet access is required for sending logs.");
                }
            }
            else if (selection == "Logout")
            {
                try
                {
                    TalviBex.Utils.Logger.CaptureMessage($"Logout button clicked", LogLevel.Information);
                    // The user must answer "Yes" to this confirmation; any other choice leaves
                    // everything unchanged.
                    var option = await displayActionSheet("Would you like to log out?", null, null, "Yes", "No");
                    if (option == "Yes")
                    {
                        TalviBex.Utils.Logger.CaptureMessage($"User logging out. Clearing out local database.", LogLevel.Information);
                        // The local walklist subjects and knock statuses are deleted before the
                        // credentials are invalidated.
                        App.WalklistDatabase.DeleteAllSubjects();
                        App.KnockstatusDatabase.DeleteAllKnockStatuses();

                        // Invalidates the credentials
                        await Task.Run(() =>
                        {
                            return GrassrootsRestClient.Logout();
                        });

                        // Navigation returns to the root page only after the logout task has
                        // finished.
                        await Navigation.PopToRootAsync();

                    }
                }
                catch (Exception e)
                {
                    TalviBex.Utils.Logger.CaptureException(e, "Encountered exception during logout attempt");
                }
            }
        }
        else
        {
            await displayAlert(string.Empty, "No menu items are available");
        }
    }

    // This gets assigned to the view event
    protected virtual async Task OnAutoFillClicked()
    {
        // Do nothing if we can't autofill
        if (!CanAutoFillPage)
        {
            // CanAutoFillPage is true only on a contact info page with autofill enabled, so the
            // call below is reached only there.
            return;
        }

        // The second guard stops the call when no contact info page has been shown yet on this
        // instance.
        if (contactInfoViewModel == null)
        {
            return;
        }
        await contactInfoViewModel.OnAutoFillClicked();
    }
    bool IsInternetAvailable()
    {
        // Only NetworkAccess.Internet counts as available; constrained, local and unknown states
        // all count as offline.
        return Connectivity.Current.NetworkAccess == NetworkAccess.Internet;
    }
    private async Task OnMarketingClicked()
    {
        TalviBex.Utils.Logger.CaptureMessage($"Marketing button clicked", LogLevel.Information);
        TalviBex.Utils.Logger.CaptureMessage($"Marketing button clicked", LogLevel.Information);
        // Each call pushes a new MarketingPage with a fresh MarketingViewModel.
        await Navigation.PushAsync(new View.MarketingPage(new MarketingViewModel()));
    }

    /// <summary>
    /// Override this with logic that autofills a question page with values from a searched subject.
    /// It mainly depends on the type of question page we are currently on, (filter by `GetCurrentQuestion()#IsType()`), and
    /// using information from the subject, alter the answers in the petition answers object
    ///
    /// For instance, if the question type is contact info, setting `SurveyAnswers.Subject` to the selected subject is handled automatically.
    /// However, if the question type is standard, it might mean that a prefilled subject intends to fill out an answer to that question. This check also applies
    /// to other question types as well, such as screen questions.
    ///
    /// This code in `RouteAutoFillFromSubjectToViewModel` basically prefills those questions with the information from the subject
    /// </summary>
    /// <param name="subject"></param>
    public virtual async Task AutoFillFromSubject(Subject subject)
    {
        // Intentionally empty
    }

    /// <summary>
    /// The subject is routed by the current question's type to the matching child viewmodel. The
    /// method reads that question's type, so the index must point at a real question and not at the
    /// summary.
    /// </summary>
    public async Task RouteAutoFillFromSubjectToViewModel(Subject subject)
    {
        // Handle autofill per question type
        var question = GetCurrentQuestion();
        // Only standard, screen and contact info questions support prefilling, and they rely on
        // SetQuestion having created their viewmodels.
        if (question.IsStandard())
        {
            await standardQuestionViewModel.AutoFillFromSubject(subject);
        }
        else if (question.IsScreen())
        {
            await screenViewModel.AutoFillFromSubject(subject);
        }
        else if (question.IsContactInfo())
        {
            await contactInfoViewModel.AutoFillFromSubject(subject);
        }
        else
        {
            TalviBex.Utils.Logger.CaptureMessage($"Unable to autofill subject, question type '{question.Type}' is unsupported for this feature", LogLevel.Information);
        }
    }

    /// <summary>
    /// The next index is chosen in priority order: the branch of the chosen answer, then the
    /// question's own branch when the step is not a skip, then the next position. A contact-info
    /// target is redirected, and when the result is not available the method calls itself with
    /// skipped set to true until an available question is shown. Reaching the summary relies on
    /// SetQuestion(null) being reached once the index runs past the end.
    /// </summary>
    private void SetNextQuestion(Question currentQuestion, bool skipped = false)
    {
        // The recorded answer for the question is compared as a string with each petition answer's
        // Id. For example, a recorded "42" matches the Answer whose Id is 42, and an answer format
        // that stores several ids in one string matches nothing.
        Answer chosenAnswer = GlobalPetition.Answers.Find(
            ans => ans.Id.ToString().Equals(SurveyAnswers.GetAnswerForQuestion(currentQuestion))
            );

        // First check Answer branching
        if (chosenAnswer != null)
        {
            // The chosen answer's Branch is a question id. An id not found in Questions, such as
            // 0, falls back to the next position.
            var nextQuestion = Questions.Find(q => q.Id == chosenAnswer.Branch);

            if (nextQuestion != null)
            {
                TalviBex.Utils.Logger.CaptureMessage($"Going to Answer Branching Question : {nextQuestion.Id.ToString()}", LogLevel.Information);
                QuestionIndex = Questions.IndexOf(nextQuestion);
            }
            else
            {
                // A branch id that is not in Questions falls back to the next position in the
                // list.
                QuestionIndex++;
            }
        }
        // Then consider question branching
        else if (currentQuestion.Branch > 0 && !skipped)
        {
            // A question-level branch is used only when Branch is positive and the step is not a
            // skip. The same id lookup and fallback apply.
            var nextQuestion = Questions.Find(q => q.Id == currentQuestion.Branch);

            if (nextQuestion != null)
            {
                TalviBex.Utils.Logger.CaptureMessage($"Going to Question Branching question : {nextQuestion.Id.ToString()}", LogLevel.Information);
                QuestionIndex = Questions.IndexOf(nextQuestion);
            }
            else
            {
                QuestionIndex++;
            }
        }
        else
        {
            // Serial order applies when there is no matching answer and no usable question branch.
            // An index past the last question becomes the summary.
            TalviBex.Utils.Logger.CaptureMessage($"No branching for this Question. Moving forward serially.", LogLevel.Information);
            QuestionIndex++;
        }
        
        // Handle a case in which the next question is a contact info, skip over it
        if (GetCurrentQuestion() != null && GetCurrentQuestion().IsContactInfoQuestion())
        {
            // When the landing question is a contact-info question, the index jumps to the first
            // question whose Type is exactly "ContactInfo". When there is none, the index moves
            // one further position.
            var contactInfoQuestion = Questions.Find(q =>q.Type.Equals("ContactInfo"));
            if (contactInfoQuestion != null)
            {
                QuestionIndex = Questions.IndexOf(contactInfoQuestion);
            } else
            {
                QuestionIndex++;
            }
        }

        // Evaluate if we have a restricted question that needs to be skipped over
        if (RestrictionEvaluator.IsRestrictedQuestionAvailable(GetCurrentQuestion(), GlobalPetition, surveyAnswers))
        {
            // Don't skip, allow for the question to be shown
            SetQuestion(GetCurrentQuestion());
        }
        else
        {
            // Find the next question that isn't restricted
            SetNextQuestion(GetCurrentQuestion(), true);
        }
    }

    /// <summary>
    /// This function is to evaluate if there are any question restrictions..
    /// </summary>
    /// <param name="question"></param>
    public bool IsQuestionRestrictionsPassed(Question question)
    {
        // Each restriction's criteria string is split on '|' into a question id, an operator and a
        // value. Only "Question" restrictions look up a real answer; any other type keeps a blank
        // Question as its source and is tested against an empty answer. The result starts as true,
        // so a null question passes.
        var isRestrictionValid = true;

        if (question != null)
        {
            // First part: Check if there are any restrictions. If not, return true
            if (question.Restrictions == null || question.Restrictions.Length == 0)
            {
                // A missing or empty Restrictions value means there is nothing to check.
                return true;
            }
            // The restrictions are read in order. An AND condition that fails returns false at
            // once, and an OR condition that passes returns true at once. Otherwise the last
            // condition decides. For example, a failing OR followed by a passing AND gives true,
            // while a single failing OR gives false.
            foreach (var restriction in question.GetRestrictions().QuestionRestrictions)
            {
                // The criteria need at least three parts. A string with fewer raises
                // IndexOutOfRangeException.
                var criteria = restriction.criteria.Split('|');
                // An operator that matches none of the branches below leaves the current result
                // unchanged.
                var logicalOperator = criteria[1];
                var operatorValue = criteria[2];
                var qId = 0;
                // This default object is not null, so restrictions whose type is not "Question"
                // still reach the operator checks with an empty answer. Under that empty answer,
                // EMPTY passes and NOTBLANK fails.
                Question sourceQuestion = new Question();
                string answerToValidate = "";

                //criteria[0] is the question ID if the restriction type is 'Question'
                if (restriction.type.Equals("Question"))
                {
                    // The id must be an integer; a non-numeric id throws FormatException.
                    qId = int.Parse(criteria[0]);
                    //Get the source Question object and find its answerId in surveyAnswers
                    sourceQuestion = GlobalPetition.Questions.Find(q => q.Id == qId);
                    // The answer is taken from the survey's answers for the source question. When
                    // the source question is not found, the null check below skips the restriction
                    // entirely.
                    answerToValidate = SurveyAnswers.GetAnswerForQuestion(sourceQuestion);
                }

                //If Question restriction, then sourceQuestion is not null. If so then evaluate the restriction...
                if (sourceQuestion != null)
                {
                    // The = and != comparisons ignore case.
                    if (logicalOperator.Equals("="))
                    {
                        TalviBex.Utils.Logger.CaptureMessage($"Evaluating = operator on Question {sourceQuestion.Title} with value = {operatorValue}", LogLevel.Information);
                        
                        // For example, a recorded answer "Yes" matches the value "yes", and a
                        // missing answer counts as not equal.
                        if (answerToValidate != null && answerToValidate.Equals(operatorValue, StringComparison.OrdinalIgnoreCase))
                        {
                            // The joining operator is compared exactly; a value other than "AND"
                            // or "OR" changes nothing.
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                // No need to process any conditions further
                                return true;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                // Das Valid - for now.
                                isRestrictionValid = true;
                            }
                        }
                        else
                        {
                            // A failed OR only marks the result false and moves on, so a later
                            // passing condition can still make the question available.
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                isRestrictionValid = false;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                return false;
                            }
                        }
                    }
                    else if (logicalOperator.Equals("!="))
                    {
                        TalviBex.Utils.Logger.CaptureMessage($"Evaluating != operator on Question {sourceQuestion.Title} with value = {operatorValue}", LogLevel.Information);
                        if (answerToValidate != null && !answerToValidate.Equals(operatorValue, StringComparison.OrdinalIgnoreCase))
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                // No need to process any conditions further
                                return true;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                // Das Valid - for now.
                                isRestrictionValid = true;
                            }
                        }
                        else
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                isRestrictionValid = false;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                return false;
                            }
                        }
                    }
                    else if (logicalOperator.Equals(">="))
                    {
                        TalviBex.Utils.Logger.CaptureMessage($"Evaluating >= operator on Question {sourceQuestion.Title} with value = {operatorValue}", LogLevel.Information);
                        // The >=, >, <= and < operators parse both sides as integers. For example,
                        // an answer of "7" passes ">= 5". A non-numeric answer or value throws
                        // FormatException.
                        if (answerToValidate != null && int.Parse(answerToValidate) >= int.Parse(operatorValue))
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                // No need to process any conditions further
                                return true;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                // Das Valid - for now.
                                isRestrictionValid = true;
                            }
                        }
                        else
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                isRestrictionValid = false;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                return false;
                            }
                        }
                    }
                    else if (logicalOperator.Equals(">"))
                    {
                        TalviBex.Utils.Logger.CaptureMessage($"Evaluating > operator on Question {sourceQuestion.Title} with value = {operatorValue}", LogLevel.Information);
                        if (answerToValidate != null && int.Parse(answerToValidate) > int.Parse(operatorValue))
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                // No need to process any conditions further
                                return true;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                // Das Valid - for now.
                                isRestrictionValid = true;
                            }
                        }
                        else
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                isRestrictionValid = false;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                return false;
                            }
                        }
                    }
                    else if (logicalOperator.Equals("<="))
                    {
                        TalviBex.Utils.Logger.CaptureMessage($"Evaluating <= operator on Question {sourceQuestion.Title} with value = {operatorValue}", LogLevel.Information);
                        if (answerToValidate != null && int.Parse(answerToValidate) <= int.Parse(operatorValue))
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                // No need to process any conditions further
                                return true;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                // Das Valid - for now.
                                isRestrictionValid = true;
                            }
                        }
                        else
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                isRestrictionValid = false;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                return false;
                            }
                        }
                    }
                    else if (logicalOperator.Equals("<"))
                    {
                        TalviBex.Utils.Logger.CaptureMessage($"Evaluating < operator on Question {sourceQuestion.Title} with value = {operatorValue}", LogLevel.Information);
                        if (answerToValidate != null && int.Parse(answerToValidate) < int.Parse(operatorValue))
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                // No need to process any conditions further
                                return true;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                // Das Valid - for now.
                                isRestrictionValid = true;
                            }
                        }
                        else
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                isRestrictionValid = false;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                return false;
                            }
                        }
                    }
                    else if (logicalOperator.Equals("CONTAINS"))
                    {
                        TalviBex.Utils.Logger.CaptureMessage($"Evaluating CONTAINS operator on Question {sourceQuestion.Title} with value = {operatorValue}", LogLevel.Information);
                        // CONTAINS is a case-sensitive substring check, so "Blue" does not contain
                        // "blue".
                        if (answerToValidate != null && answerToValidate.Contains(operatorValue))
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                // No need to process any conditions further
                                return true;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                // Das Valid - for now.
                                isRestrictionValid = true;
                            }
                        }
                        else
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                isRestrictionValid = false;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                return false;
                            }
                        }
                    }
                    else if (logicalOperator.Equals("NOTCONTAINS"))
                    {
                        TalviBex.Utils.Logger.CaptureMessage($"Evaluating NOT CONTAINS operator on Question {sourceQuestion.Title} with value = {operatorValue}", LogLevel.Information);
                        // NOTCONTAINS also passes when no answer is recorded.
                        if (answerToValidate == null || !answerToValidate.Contains(operatorValue))
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                // No need to process any conditions further
                                return true;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                // Das Valid - for now.
                                isRestrictionValid = true;
                            }
                        }
                        else
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                isRestrictionValid = false;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                return false;
                            }
                        }
                    }
                    else if (logicalOperator.Equals("EMPTY"))
                    {
                        TalviBex.Utils.Logger.CaptureMessage($"Evaluating EMPTY operator on Question {sourceQuestion.Title} with value = {operatorValue}", LogLevel.Information);
                        // EMPTY treats no answer, an empty string and "0" alike, so an unchecked
                        // value stored as "0" counts as empty. NOTBLANK below is its exact
                        // opposite.
                        if ( answerToValidate == null || answerToValidate.Length == 0 || answerToValidate.Equals("0") )
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                // No need to process any conditions further
                                return true;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                // Das Valid - for now.
                                isRestrictionValid = true;
                            }
                        }
                        else
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                isRestrictionValid = false;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                return false;
                            }
                        }
                    }
                    else if (logicalOperator.Equals("NOTBLANK"))
                    {
                        TalviBex.Utils.Logger.CaptureMessage($"Evaluating NOT BLANK operator on Question {sourceQuestion.Title} with value = {operatorValue}", LogLevel.Information);
                        // This passes only when an answer is present, has at least one character
                        // and is not "0".
                        if ( answerToValidate != null && answerToValidate.Length > 0 && !answerToValidate.Equals("0") )
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                // No need to process any conditions further
                                return true;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                // Das Valid - for now.
                                isRestrictionValid = true;
                            }
                        }
                        else
                        {
                            if (restriction.joiningOperator.Equals("OR"))
                            {
                                isRestrictionValid = false;
                            }
                            else if (restriction.joiningOperator.Equals("AND"))
                            {
                                return false;
                            }
                        }
                    }

                }
            }
        }
        // The result is returned only when no AND failure or OR success returned early; it
        // reflects the last condition that changed it.
        return isRestrictionValid;
    }


    /// <summary>
    /// Going back erases what was answered on the page being left, then shows the previous entry of
    /// the shared path. For example, with the path [A, B, C] on C, C's answers are removed, the
    /// path becomes [A, B] and B is shown with its earlier answer still present.
    /// </summary>
    private void SetPreviousQuestion()
    {
        // On the summary this question is null, and the null is passed on to the removal and
        // lookup calls below.
        var question = GetCurrentQuestion();
        // The answer is removed before moving, so returning forward later starts that question
        // blank.
        SurveyAnswers.RemoveAnswerForQuestion(question);

        // Post backwards navigation clean-up
        // If backtracking to a PDF, remove any set signatures
        if (question?.IsPDF() == true)
        {
            // Leaving a PDF question backwards drops all four stored signatures, so they have to
            // be captured again.
            RemoveGlobalProperty("$SIGNATURE1");
            RemoveGlobalProperty("$SIGNATURE2");
            RemoveGlobalProperty("$SIGNATURE3");
            RemoveGlobalProperty("$SIGNATURE4");
        }
        // A screen question's child answers are stored under each child question, so each one is
        // removed as well.
        var screenQuestions = GlobalPetition.GetScreenQuestionsForQuestion(question);

        if (screenQuestions != null && screenQuestions.Count > 0)
        {
            foreach (Question childQuestion in screenQuestions)
            {
                SurveyAnswers.RemoveAnswerForQuestion(childQuestion);
            }
        }


        // With only one visited entry there is nowhere to step back to inside the survey, so the
        // questions page itself is popped.
        if (VisitedQuestions.Count == 1)
        {
            Navigation.PopAsync();
        }
        else
        {
            // The current entry is dropped and the new last entry is shown.
            VisitedQuestions.Remove(VisitedQuestions.Last());
            var nextQuestion = VisitedQuestions.Last();

            SetQuestion(nextQuestion);
            // The index is updated after SetQuestion, so PageChanged handlers still see the old
            // index. SetQuestion itself does not read it.
            QuestionIndex = Questions.IndexOf(nextQuestion);
        }
    }

    /// <summary>
    /// The check requires SurveyAnswers.Language to be set, because Equals is called on it. Only
    /// Spanish uses the petition's translated text.
    /// </summary>
    protected string GetQuestionText(Question question)
    {
        // Return the translated string unless the petition doesn't have a translation, in that case, return the original English string
        if (SurveyAnswers.Language.Equals(TalviBex.Model.Constants.Language.Spanish))
        {
            return GlobalPetition.GetTranslatedTextForQuestion(question);
        }
        else
        {
            return question.Text;
        }
    }

    /// <summary>
    /// This follows the same language rule for titles. SetQuestion uses it for every question page.
    /// </summary>
    protected string GetQuestionTitle(Question question)
    {
        // Return the translated string unless the petition doesn't have a translation, in that case, return the original English string
        if (SurveyAnswers.Language.Equals(TalviBex.Model.Constants.Language.Spanish))
        {
            return GlobalPetition.GetTranslatedTitleForQuestion(question);
        }
        else
        {
            return question.Title;
        }
    }

    /// <summary>
    /// This returns an answer list rather than text. The Spanish list comes from the petition's
    /// translations, and any other language gets the plain answers.
    /// </summary>
    protected List<Answer> GetAnswersForQuestion(Question question)
    {
        // Return the translated string unless the petition doesn't have a translation, in that case, return the original English string
        if (SurveyAnswers.Language.Equals(TalviBex.Model.Constants.Language.Spanish))
        {
            return GlobalPetition.GetTranslatedAnswersForQuestion(question);
        }
        else
        {
            return GlobalPetition.GetAnswers(question);
        }
    }

    /// <summary>
    /// The first logo entry containing "logo_huge" is used as the custom logo, and the default logo
    /// is hidden. Without such an entry, the bundled logo_huge.png file is shown.
    /// </summary>
    public void SetCustomLogo(Petition petition)
    {
        // A petition with no "logos" script property yields null, which leads to the default logo.
        List<string> logos = petition.GetStringArrayScriptProperty("logos");
        if (logos != null)
        {
            if (logos.Find(val => val.Contains("logo_huge")) != null)
            {
                // The entry must be an absolute URI such as ".../logo_huge.png", because the Uri
                // constructor throws on relative text.
                CustomLogoUrl = ImageSource.FromUri(new Uri(logos.Find(val => val.Contains("logo_huge"))));
                LogoEnabled = "false";
                CustomLogoEnabled = "true";
                return;
            }
        }

        // The default path also resets the flags, so a logo switched on earlier is turned off
        // again.
        LogoEnabled = "true";
        CustomLogoEnabled = "false";
        CustomLogoUrl = ImageSource.FromFile("logo_huge.png");
    }
}
