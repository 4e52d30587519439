/*
 * Shows how many stored API requests fall in each category, read from App.ApiRequestDatabase on a
 * background task and exposed as strings for binding. Refresh re-reads the counts. Sync runs the
 * REST client's RequestRunner in the background and then re-reads them. Both set IsBusy and keep
 * EnableSyncRequests as its inverse, so the sync control is disabled while work runs. The
 * constructor starts a first load at once.
 */
using TalviBex.Utils;
using System.Threading.Tasks;

namespace TalviBex.Viewmodel
{
    public class DiagnosticsViewModel : CoreViewModel
    {
        private string _totalRequests = "";
        private string _knockRequests = "";
        private string _petitionAnswersRequests = "";
        private string _loginRequests = "";
        private string _logoutRequests = "";
        private string _gpsRequests = "";
        private string _failedRequests = "";
        private string _unsentRequests = "";
        /// <summary>
        /// Always written as !IsBusy, so it starts true and turns false while a load or sync runs.
        /// </summary>
        private bool enable_sync_requests = true;

        public DiagnosticsViewModel()
        {
            SyncRequestsCommand = new Command(() => { RunRequestRunner(); });
            RefreshCommand = new Command(() => { GetRequestInfo(); });
            // Not awaited, so the counts show empty strings until this first load finishes.
            GetRequestInfo();
        }

        #region Properties

        public string TotalRequests
        {
            get => _totalRequests;
            set => SetProperty(ref _totalRequests, value);
        }

        public string KnockRequests
        {
            get => _knockRequests;
            set => SetProperty(ref _knockRequests, value);
        }

        public string PetitionAnswersRequests
        {
            get => _petitionAnswersRequests;
            set => SetProperty(ref _petitionAnswersRequests, value);
        }

        public string LoginRequests
        {
            get => _loginRequests;
            set => SetProperty(ref _loginRequests, value);
        }

        public string LogoutRequests
        {
            get => _logoutRequests;
            set => SetProperty(ref _logoutRequests, value);
        }

        public string GpsRequests
        {
            get => _gpsRequests;
            set => SetProperty(ref _gpsRequests, value);
        }

        public string FailedRequests
        {
            get => _failedRequests;
            set => SetProperty(ref _failedRequests, value);
        }

        /// <summary>
        /// Read fresh on each get. Nothing here raises a change for it, so a binding shows the time
        /// it last read.
        /// </summary>
        public string DeviceTime { get => DeviceHelper.GetDeviceTime(); }

        public string UnsentRequests
        {
            get => _unsentRequests;
            set => SetProperty(ref _unsentRequests, value);
        }

        private async void GetRequestInfo()
        {
            Logger.CaptureMessage("Refresh Button clicked.");
            IsBusy = true;
            EnableSyncRequests = !IsBusy;

            // Fields are written directly inside the task so that no PropertyChanged is raised off
            // the UI thread. The notifications follow after the await, which resumes on the
            // caller's context when one was captured.
            await Task.Run(() =>
            {
                // Each count is its own query, so the numbers are not one snapshot and may not add
                // up if requests change in between.
                _totalRequests = App.ApiRequestDatabase.GetAllRequests().Count.ToString();
                _unsentRequests = App.ApiRequestDatabase.GetUnsyncedRequests().Count.ToString();
                _knockRequests = App.ApiRequestDatabase.GetKnockRequests().Count.ToString();
                _loginRequests = App.ApiRequestDatabase.GetLoginRequests().Count.ToString();
                _petitionAnswersRequests = App.ApiRequestDatabase.GetPetitionAnswersRequests().Count.ToString();
                _failedRequests = App.ApiRequestDatabase.GetFailedRequests().Count.ToString();
                _logoutRequests = App.ApiRequestDatabase.GetLogoutRequests().Count.ToString();
                _gpsRequests = App.ApiRequestDatabase.GetGpsRequests().Count.ToString();
            });

            // A new count needs both a field write above and a notification here, or the view
            // keeps showing the old value.
            OnPropertyChanged(nameof(TotalRequests));
            OnPropertyChanged(nameof(UnsentRequests));
            OnPropertyChanged(nameof(KnockRequests));
            OnPropertyChanged(nameof(LoginRequests));
            OnPropertyChanged(nameof(PetitionAnswersRequests));
            OnPropertyChanged(nameof(FailedRequests));
            OnPropertyChanged(nameof(LogoutRequests));
            OnPropertyChanged(nameof(GpsRequests));

            IsBusy = false;
            EnableSyncRequests = !IsBusy;
        }

        /// <summary>
        /// IsBusy stays true straight into GetRequestInfo, which clears it once its counts are in.
        /// That call is async void, so this method does not wait for the refresh to finish.
        /// </summary>
        public async void RunRequestRunner()
        {
            IsBusy = true;
            EnableSyncRequests = !IsBusy;
            Logger.CaptureMessage("Sync Requests button clicked. Syncing requests");

            // Run the request runner
            await Task.Run(() => GrassrootsRestClient.RequestRunner());

            // Refresh the request info
            GetRequestInfo();
        }

        public Command SyncRequestsCommand { get; }
        public Command RefreshCommand { get; }
        #endregion

        public bool EnableSyncRequests
        {
            get => enable_sync_requests;
            set => SetProperty(ref enable_sync_requests, value);
        }
    }
}
