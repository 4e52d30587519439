/*
 * Shows one location's subjects as a list of address entries, refreshes that list from the server
 * and the local walklist database, and starts surveys from it. The constructor starts a refresh
 * without awaiting it; the refresh asks the API to update this location, reads every local
 * subject, drops duplicate locally created records, and builds one address entry per remaining
 * subject of this location. New records are written as placeholder subjects whose fields prefill
 * the survey's answers, while a quick survey sends only a collected answer and marks the subject
 * with status 14, rolling back if the save fails.
 */
using System.Windows.Input;
using TalviBex.Data.Remote;
using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace TalviBex.Viewmodel;

public class LocationViewModel : CoreViewModel
{
    private string _location;
    public INavigation Navigation;
    
    private bool _is_location_refreshing;
    public bool IsLocationRefreshing
    {
        get => _is_location_refreshing;
        set
        {
            SetProperty(ref _is_location_refreshing, value);
        }
    }

    private List<WalklistFilterViewModel.WalklistAddress> _walklist_addresses;
    public List<WalklistFilterViewModel.WalklistAddress> WalklistAddresses
    {
        get => _walklist_addresses;
        set
        {
            SetProperty(ref _walklist_addresses, value);
        }
    }

    private List<Subject> _subjects;
    public List<Subject> Subjects
    {
        get => _subjects;
        set
        {
            SetProperty(ref _subjects, value);
        }
    }

    public Command NewRecordCommand { get; }

    private bool _inside_refresh = false;

    private Color _borderColor = Colors.Green;

    public LocationViewModel(string location)
    {
        _location = location;
        // _location is the location name; it filters subjects during refresh and is stored on new
        // records.
        Title = "Location: " + _location;
        
        RefreshLocationCommand = new Command(async () =>
        {
            await OnRefreshLocationButtonClicked();
        });
        
        OpenWalklistDetails = new Command<WalklistFilterViewModel.WalklistAddress>(address =>
        {
            ShowSubjectsAtAddress(address);
        });

        NewRecordCommand = new Command(async () =>
        {
            await onNewRecordClicked();
        });

        var appTheme = GlobalPetition.GetAppThemeColor();
        BorderColor = appTheme;

        // Not awaited, so the constructor returns before the address list is filled.
        OnRefreshLocationButtonClicked();
    }

    public void onAppearing()
    {
        // Clears the busy flag that ShowSubjectsAtAddress and onNewRecordClicked leave set when
        // they navigate away.
        IsBusy = false;
        IsLocationRefreshing = true;
    }

    private Walklist GetWalklist(string location)
    {
        // Blocks the caller until the thread-pool request returns the walklist.
        return Task.Run(() => GrassrootsRestClient.GetWalklist(null, location)).Result;
    }

    public void ShowSubjectsAtAddress(WalklistFilterViewModel.WalklistAddress address)
    {
        // Addresses with no subjects are ignored and no page is opened.
        if (address != null && address.Subjects.Any())
        {
            IsBusy = true;
            var vm = new WalklistFilterViewModel((Petition)GetGlobalProperty("petition"));
            Navigation.PushAsync(new View.WalklistDetailsPage(new WalklistDetailsViewModel(vm, address, true)));
        }
    }

    private bool insertAnswer(PetitionAnswers answers, string variable, string value)
    {
        // Returns false without adding anything when there is no global petition or it has no
        // question for the variable, so prefill skips variables the survey lacks.
        var question = GlobalPetition?.GetQuestion(variable);
        if (question != null)
        {
            var answer = new QuestionAnswer(question.Id, value, value);
            answer.HasValue = true;
            answers.Answers.Add(answer);
            return true;
        }
        return false;
    }
    
    public async Task onNewRecordClicked()
    {
        IsBusy = true;
        Logger.CaptureMessage("New Record button clicked", LogLevel.Information);
        var subject = new Subject();

        subject.Id = null;
        subject.Location = _location;
        subject.FirstName = "Completed";
        subject.LastName = "Survey";
        subject.Address = "Completed Survey";
        // The current Unix time in seconds makes each placeholder's apartment differ from earlier
        // ones; refresh uses this value to detect duplicates.
        subject.Apartment = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        subject.City = "Bristol";
        subject.State = "PA";
        subject.Zip = "19007";
        subject.Date = DateTime.UtcNow.ToString();

        var petition_answers = new PetitionAnswers(subject);

        // prefill answers from the subject information, before the survey builds its first page from them.
        insertAnswer(petition_answers, "$LOCATION", subject.Location);
        insertAnswer(petition_answers, "$FIRST_NAME", subject.FirstName);
        insertAnswer(petition_answers, "$LAST_NAME", subject.LastName);
        insertAnswer(petition_answers, "$ADDRESS", subject.Address);
        insertAnswer(petition_answers, "$APARTMENT", subject.Apartment);
        insertAnswer(petition_answers, Question.DATE, subject.Date);
        insertAnswer(petition_answers, "$CITY", subject.City);
        insertAnswer(petition_answers, "$STATE", subject.State);
        insertAnswer(petition_answers, "$ZIP", subject.Zip);

        var viewModel = new QuestionsViewModel(petition_answers, true, false);
        await Navigation.PushAsync(new View.QuestionsPage(viewModel));
    }

    private async Task OnRefreshLocationButtonClicked()
    {
        // Prevents overlapping refreshes; the flag is cleared only at the end of the method.
        if (_inside_refresh)
        {
            return;
        }

        _inside_refresh = true;
        
        IsBusy = true;

        await ServiceProvider.Current.GetRequiredService<IGrassrootsApi>()
            .GetWalklistSinceLastCheck(_location);

        var subjects = App.WalklistDatabase.GetAllSubjects();

        Subjects = subjects;
        
        var globalPetition = (Petition)GetGlobalProperty("petition");
        
        var addresses = new List<WalklistFilterViewModel.WalklistAddress>();
        var subjectsInAddress = new List<Subject>();
        // The apartments as stored, since the loop below clears them on the subjects it shows.
        var apartments = Subjects.Select(x => x.Apartment).ToList();

        foreach (var subject in Subjects)
        {
            if (subject.Location == _location)
            {
                // Case where you create a new record inside of location screen
                if (subject.Hid == 0 && apartments.Where(x => x == subject.Apartment)
                        .ToList().Count > 1)
                {
                    App.WalklistDatabase.DeleteSubject(subject);
                    continue;
                }
                // The apartment is cleared on the in-memory subject, so every address entry below
                // is created with an empty apartment.
                subject.Apartment = "";
                // The same list is cleared and reused for every address; each entry copies it into
                // its own collection.
                subjectsInAddress.Clear();
                subjectsInAddress.Add(subject);
                addresses.Add(new WalklistFilterViewModel.WalklistAddress(globalPetition,subject.Address,subject.Apartment,subjectsInAddress));
            }
        }

        WalklistAddresses = addresses;
        
        _inside_refresh = false;
        IsLocationRefreshing = false;
        IsBusy = false;
    }

    public async void SurveyThisAddress(WalklistFilterViewModel.WalklistAddress address)
    {
        var subjects = address.Subjects;
        if (subjects != null && subjects.Count > 0)
        {
            QuickSurveyInProgress = true;
            // Only the first subject at the address is surveyed.
            var subject = subjects[0];
            var answers = new PetitionAnswers(subject);

            // Add collected answer. Only this should get sent up to backend.
            var question = GlobalPetition.GetQuestionWithVarName("$COLLECTED");

            if (question != null)
            {
                answers.UpsertAnswer(new QuestionAnswer(question.Id, "1"));
            }
            answers.SurveyElapsedTime.SurveyEndTime = DeviceHelper.GetDeviceTime();
            var status = subject.Status;
            // The status is switched to "14" before the save so the saved subject carries it; the
            // old value is kept so it can be restored if the save fails.
            subject.Status = "14";
            var success = await GrassrootsRestClient.SaveAnswers(answers);

            if (success)
            {
                App.WalklistDatabase.UpdateSubject(subject);
                // Status 14 on the address is the knock status whose LocalId is 14, matching the
                // "14" set above.
                address.SetSubjectStatus(subject.Id.Value,GlobalPetition.KnockStatuses.First(x => x.LocalId == 14));
                QuickSurveyInProgress = false;
            }
            else
            {
                subject.Status = status;
                QuickSurveyInProgress = false;
                ShowToast("Error: Survey not sent");
            }
        }
    }

    public ICommand RefreshLocationCommand { get; }
    public ICommand OpenWalklistDetails { get; }

    private bool _quickSurveyInProgress = false;
    public bool QuickSurveyInProgress
    {
        get => _quickSurveyInProgress;
        set => SetProperty(ref _quickSurveyInProgress, value);
    }

    public Color BorderColor
    {
        get => _borderColor;
        set => SetProperty(ref _borderColor, value);
    }
}
