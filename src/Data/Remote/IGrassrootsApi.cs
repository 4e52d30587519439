/*
 * Declares the app's server operations: sign-in and sign-out, fetching petitions, walklists and
 * locations, reporting knocks and answers, validating email and phone, messaging, sales and
 * subject searches. It also declares device-side duties such as GPS tracking and the location
 * permission check. Authorization and Imei are read-write properties on the implementing instance.
 */
using TalviBex.Model;

namespace TalviBex.Data.Remote;

/// <summary>
/// The app's calls to its API server.
/// </summary>
public interface IGrassrootsApi
{
    string Authorization { get; set; }
    string Imei { get; set; }
    Task<OAuthResponse> GetAuthToken(User user);
    Task Logout();
    Task Login();
    Task<Petition> GetPetition();
    Task<Walklist> GetWalklist(DateTime? lastChecked = null, string location = "");
    Task<Walklist> GetWalklistSinceLastCheck(string location = "");
    Task<LocationList> GetLocationList();
    Task KnockEvent(Subject subject);
    /// <summary>
    /// Overload that reports several subjects in one call.
    /// </summary>
    Task KnockEvent(List<Subject> subjects);
    Task<bool> SaveAnswers(PetitionAnswers petitionAnswers);
    Task<EmailValidationResponse> ValidateEmail(string email);
    Task<PhoneValidationResponse> ValidatePhone(string phone);
    void StartGpsTracking();
    Task<PermissionStatus> CheckAndRequestLocationPermission();
    Task GetListOfAvailableReports();
    Task<string> GetMobileReport(string reportName);
    void DownloadResources(Petition petition);
    Task<TextMessages> GetTextMessages(ChatMessageRequest messageRequest);
    Task<string> SendTextMessage(ChatMessageRequest messageRequest);
    Task<ExecuteSaleResponse> ExecuteSale(ExecuteSaleData saleData);
    Task<List<Subject>> SearchForSubjects(string firstName, string lastName, string city, string zip, string address);
    Task RequestRunner();
}
