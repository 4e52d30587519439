/*
 * Backs the walklist page: it builds a WalklistFilterViewModel from the local database and exposes
 * commands that open the filter pages, reset the filters, refresh the list from the server, and
 * open an address's details. Filter and details pages receive the same Filters instance, so their
 * changes show up in this list. Navigation is a public field that must be assigned before any
 * navigating command runs. SurveyThisAddress records a quick survey for the first subject at an
 * address and marks that address contacted.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using TalviBex.Data.Remote;
using TalviBex.Model;
using TalviBex.Utils;
using TalviBex.View;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace TalviBex.Viewmodel;

public class WalklistViewModel : CoreViewModel
{
    public INavigation Navigation;

    public WalklistFilterViewModel Filters { get; }

    private bool _quickSurveyInProgress;

    private Color _borderColor = Colors.Green;

    public WalklistViewModel()
    {
        this.KnockstatusFilterCommand = new Command(() => this.OnKnockstatusFilterClicked());
        this.StreetFilterCommand = new Command(() => this.OnStreetFilterClicked());
        this.ResetFilterCommand = new Command(() => this.OnResetFilterButtonClicked());
        this.RefreshWalklistCommand = new Command(async () => await this.OnRefreshWalklistButtonClicked());
        this.OpenWalklistDetails = new Command<WalklistFilterViewModel.WalklistAddress>((address) => this.ShowSubjectsAtAddress(address));

        // GlobalPetition must already be set here, because the theme color and Filters both read
        // it.
        this.BorderColor = GlobalPetition.GetAppThemeColor();
        this.Filters = new WalklistFilterViewModel(GlobalPetition);
        var subjects = App.WalklistDatabase.GetAllSubjects();
        this.Filters.RefreshWith(subjects);

        // Any CallRefreshWalklistMessage on the default messenger runs the same server refresh as
        // the refresh button.
        WeakReferenceMessenger.Default.Register<CallRefreshWalklistMessage>(this, async(r, m) => await OnRefreshWalklistButtonClicked());
    }

    public void onAppearing()
    {
        //Reset the busy state of the Viewmodel
        IsBusy = false;
    }

    public void ShowSubjectsAtAddress(WalklistFilterViewModel.WalklistAddress address)
    {
        if (address != null
                && address.Subjects.Any())
        {
            // IsBusy stays set after the push; onAppearing clears it when this page shows again.
            IsBusy = true;
            this.Navigation.PushAsync(new WalklistDetailsPage(new WalklistDetailsViewModel(this.Filters, address, false)));
        }
    }

    private void OnResetFilterButtonClicked()
    {
        this.Filters.ClearFilters();
        IsBusy = false;
    }

    private async Task OnRefreshWalklistButtonClicked()
    {
        this.IsBusy = true;
        // The server refresh is awaited before the local database is read again, so the rebuilt
        // rows reflect what it fetched.
        await ServiceProvider.Current.GetRequiredService<IGrassrootsApi>().GetWalklistSinceLastCheck("");

        // refresh
        var subjects = App.WalklistDatabase.GetAllSubjects();
        this.Filters.RefreshWith(subjects);

        this.IsBusy = false;
    }

    private void OnKnockstatusFilterClicked()
    {
        // Without subjects there is nothing to filter, so a toast is shown instead of an empty
        // filter page.
        if (this.Filters.HasSubjects)
        {
            this.IsBusy = true;
            this.Navigation.PushModalAsync(new KnockstatusFilter(new KnockstatusFilterViewModel(this.Filters)));
        }
        else
        {
            IsBusy = false;
            this.ShowToast("No addresses found.");
        }
    }

    private void OnStreetFilterClicked()
    {
        if (this.Filters.HasSubjects)
        {
            this.IsBusy = true;
            this.Navigation.PushModalAsync(new StreetFilter(new StreetFilterViewModel(this.Filters)));
        }
        else
        {
            IsBusy = false;
            this.ShowToast("No addresses found.");
        }
    }

    public async void SurveyThisAddress(WalklistFilterViewModel.WalklistAddress address)
    {
        if (address.Subjects is { Count: > 0 } subjects)
        {
            this.QuickSurveyInProgress = true;

            // Only the first subject at the address is surveyed and marked.
            var subject = subjects[0];
            var petitionAnswers = new PetitionAnswers(subject);

            // Write the collected question's answer
            var collectedQuestion = GlobalPetition.GetQuestionWithVarName("$COLLECTED");
            if (collectedQuestion != null)
            { 
                // The "$COLLECTED" answer is written only when the petition defines such a
                // question.
                petitionAnswers.UpsertAnswer(new QuestionAnswer(collectedQuestion.Id, "1"));
            }

            petitionAnswers.SurveyElapsedTime.SurveyEndTime = DeviceHelper.GetDeviceTime();
            // Status is set before sending so the saved local record carries it; on failure the
            // in-memory subject gets its old status back.
            var status = subject.Status;
            subject.Status = "14"; // this is magic string 'contacted' by default

            var res = await GrassrootsRestClient.SaveAnswers(petitionAnswers);
            if (res)
            {
                App.WalklistDatabase.UpdateSubject(subject);
                // After the database update, SetSubjectStatus refreshes this row's color and
                // canvassed flag; First throws if the petition has no status with LocalId 14.
                address.SetSubjectStatus(subject.Id!.Value,
                    GlobalPetition.KnockStatuses.First(x => x.LocalId == 14)); // Contacted

                this.QuickSurveyInProgress = false;
            }
            else
            {
                subject.Status = status;
                this.QuickSurveyInProgress = false;
                this.ShowToast("Error: Survey not sent");
            }
        }
    }

    public ICommand ResetFilterCommand { get; }

    public ICommand RefreshWalklistCommand { get; }

    public ICommand KnockstatusFilterCommand { get; }

    public ICommand StreetFilterCommand { get; }

    public ICommand OpenWalklistDetails { get; }

    public bool QuickSurveyInProgress
    {
        get => _quickSurveyInProgress;
        set
        {
            SetProperty(ref _quickSurveyInProgress, value);
        }
    }

    public Color BorderColor
    {
        get => _borderColor;
        set
        {
            SetProperty(ref _borderColor, value);
        }
    }
}
