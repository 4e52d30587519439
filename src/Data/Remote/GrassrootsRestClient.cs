/*
 * Wraps the app's calls to the remote service and keeps a local queue of outgoing writes so they
 * can be replayed later. Knocks, survey answers, login and logout events and GPS fixes are first
 * stored as UNSYNCED ApiRequest rows. The call is then tried when the device is online, and the
 * row is marked SYNCED on a success reply and, for most kinds, on a 3xx/4xx reply. Rows left
 * UNSYNCED are resent by RequestRunner using the token and device id stored in each row. Read
 * calls (petition, walklist, locations, reports, validation, chat, subject search) give back null,
 * an empty string or an empty list when offline or on failure. Every call goes through one static
 * HttpClient whose default headers are rebuilt before each send, and GetAuthToken clears local
 * preferences and databases before it logs in.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Extensions.Logging;

using static TalviBex.Model.Constants;

using Preferences = Microsoft.Maui.Storage.Preferences;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalviBex.Data.Remote;

/// <summary>
/// Implements IGrassrootsApi over HTTP. The HttpClient and the settings store are static, so all
/// instances share the same client, the same default headers and the same persisted Authorization
/// and Imei values.
/// </summary>
public class GrassrootsRestClient : IGrassrootsApi
{
    /// <summary>
    /// Shared by all instances and reassigned by the constructor. Its DefaultRequestHeaders are
    /// cleared and refilled before sends, so the header state on it is whatever the most recent
    /// setter left there.
    /// </summary>
    private static HttpClient client = new HttpClient();

    /// <summary>
    /// Backing store for Authorization and Imei. The Settings implementation forwards to MAUI
    /// Preferences, so values survive app restarts until Preferences.Clear runs.
    /// </summary>
    private static ISettings AppSettings { get; } = new Settings();

    /// <summary>
    /// Minimal string key/value contract; GetValueOrDefault returns its second argument when the
    /// key is absent.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string name, string value);
        void AddOrUpdateValue(string name, string value);
    }

    /// <summary>
    /// Forwards both operations directly to Microsoft.Maui.Storage.Preferences with no caching, so
    /// a read reflects the last write or clear.
    /// </summary>
    private sealed class Settings : ISettings
    {
        public void AddOrUpdateValue(string name, string value)
        {
            Preferences.Set(name, value);
        }

        public string GetValueOrDefault(string name, string value)
        {
            return Preferences.Get(name, value);
        }
    }


    /// <summary>
    /// Bearer token used by SetOauthHeaders and copied into every queued ApiRequest. A read returns
    /// an empty string when nothing is stored, including right after Preferences.Clear.
    /// </summary>
    public string Authorization
    {
        set { AppSettings.AddOrUpdateValue("Authorization", value); }
        get { return AppSettings.GetValueOrDefault("Authorization", string.Empty); }
    }


    /// <summary>
    /// Device identifier sent as the imei header and stored with each queued request. Like
    /// Authorization, it reads as an empty string when unset.
    /// </summary>
    public string Imei
    {
        set { AppSettings.AddOrUpdateValue("Imei", value); }
        get { return AppSettings.GetValueOrDefault("Imei", string.Empty); }
    }


    /// <summary>
    /// Each construction replaces the static client, so creating an instance discards the headers
    /// set on the client that earlier instances were sharing.
    /// </summary>
    public GrassrootsRestClient()
    {
        client = new HttpClient();
    }

    /// <summary>
    /// Resets local state and then posts the credentials as a form. Returns the parsed token only
    /// on a 2xx reply, and null when offline, on a non-success status or when the call throws. The
    /// returned token is not written into Authorization here.
    /// </summary>
    public async Task<OAuthResponse> GetAuthToken(User user)
    {
        // Clearing preferences first also erases Authorization, Imei and logged_in, so the
        // ApiRequest built below records empty token and device id values.
        Preferences.Clear();
        Microsoft.Maui.Storage.SecureStorage.Default.Remove("basic_auth");
        // Local walklist subjects and knock statuses are deleted before the network attempt, so
        // they are gone even when the login then fails.
        App.WalklistDatabase.DeleteAllSubjects();
        App.KnockstatusDatabase.DeleteAllKnockStatuses();

        // This object, which still holds the password, is what PostAsyncEncoded sends as the form
        // body; the logged record below is built separately.
        var oAuthRequest = new OAuthRequest(user.Username, user.Password);

        Logger.CaptureMessage("Uploading auth request to ApiRequest table");
        var authRecord = JObject.FromObject(user);
        // Removes the password property by case-insensitive name match, so the stored request body
        // holds no password. The ?. makes this a no-op if the property is absent.
        authRecord.Property(nameof(User.Password), StringComparison.OrdinalIgnoreCase)?.Remove();
        // Stored already marked SYNCED, so RequestRunner, which only reads unsynced rows, does not
        // replay it.
        ApiRequest AuthRequest = new ApiRequest(RequestType.POST, RequestStatus.SYNCED, AUTH, Constants.URLS.authURL, JsonConvert.SerializeObject(authRecord), Imei, Authorization);
        App.ApiRequestDatabase.UpsertRequest(AuthRequest);

        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Running auth request with User " + user.Username);

            try
            {
                // Passing true makes SendAsync rebuild the default headers from Authorization and
                // Imei, which are empty at this point after the clear above.
                var response = await PostAsyncEncoded(Constants.URLS.authURL, oAuthRequest, true);
                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    OAuthResponse auth = JsonConvert.DeserializeObject<OAuthResponse>(responseString);
                    Logger.CaptureMessage("Auth success for User " + user.Username);
                    // logged_in is the flag StartGpsTracking's timer checks to keep running.
                    Preferences.Set("logged_in", true);
                    // Stores username:password as Base64 of its ASCII bytes. For user a and
                    // password b the stored value is YTpi, the Base64 of "a:b".
                    string basicAuth = Convert.ToBase64String(Encoding.ASCII.GetBytes(user.Username + ":" + user.Password));
                    await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("basic_auth", basicAuth);


                    return auth;
                }
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
                return null;
            }
        }

        // Reached when offline or when the reply was not a success status; both give null, the
        // same as the exception path.
        return null;
    }

    /// <summary>
    /// Queues a logout event, tries to send it, and then clears the stored credentials whatever the
    /// outcome. Unlike the other live writes, a 3xx/4xx reply here leaves the row UNSYNCED.
    /// </summary>
    public async Task Logout()
    {
        Logger.CaptureMessage("Uploading logout request to ApiRequest table");
        // The event is captured once and used for both the queued body and the live call, so both
        // carry the same data.
        var logout = new EventInfo().GetCurrentEventInfo();
        // Built before the credentials are cleared below, so the queued row keeps the current
        // token and device id for RequestRunner to replay later.
        ApiRequest logoutRequest = new ApiRequest(RequestType.PUT, RequestStatus.UNSYNCED, LOGOUT, Constants.URLS.logoutURL, JsonConvert.SerializeObject(logout), Imei, Authorization);
        App.ApiRequestDatabase.UpsertRequest(logoutRequest);

        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Running logout request.");

            try
            {
                var response = await PutAsyncEncoded(Constants.URLS.logoutURL, logout, true);

                if (response.IsSuccessStatusCode)
                {
                    logoutRequest.requestStatus = RequestStatus.SYNCED;
                    App.ApiRequestDatabase.UpsertRequest(logoutRequest);
                    Logger.CaptureMessage("Successfully logged out.");
                }
                else
                {
                    Logger.CaptureMessage("Logout Error. " + response.ReasonPhrase);
                }
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");

            }
        }

        // Cleared only after the send, because SetOauthHeaders reads Authorization and Imei when
        // the request goes out.
        Authorization = null;
        Imei = null;

        // Also removes logged_in, which makes the GPS timer stop on its next tick.
        Preferences.Clear();
    }
    /// <summary>
    /// Fetches and deserializes the petition. Returns null when offline, on a non-success status or
    /// on any exception, and logs the raw response body in full on success.
    /// </summary>
    public async Task<Petition> GetPetition()
    {
        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Runnning Petition GET call");
            try
            {
                var response = await GetAsync(Constants.URLS.petitionGetURL);
                if (response.IsSuccessStatusCode)
                {
                    Logger.CaptureMessage("Petition GET successful");
                    string responseString = await response.Content.ReadAsStringAsync();
                    Logger.CaptureMessage(responseString);
                    Petition responsePetition = JsonConvert.DeserializeObject<Petition>(responseString);
                    return responsePetition;
                }
                else
                {
                    Logger.CaptureMessage("Petition GET failed. Returning null");
                    return null;
                }


            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Downloads the walklist, optionally only the changes since lastChecked and only for one
    /// location, stores its subjects in the local database and records the refresh time for that
    /// location. Returns null when offline, on a non-success status, on 204 No Content, or when
    /// anything throws.
    /// </summary>
    public async Task<Walklist> GetWalklist(DateTime? lastChecked = null, String location = "")
    {
        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Running Walklist GET call");
            try
            {
                string URL = Constants.URLS.walklistAllURL;
                // Only the first parameter uses '?'. With since alone the URL ends in ?since=...,
                // with location alone in ?location=..., and with both in ?since=...&location=... .
                // A location of "North Side" is escaped as North%20Side.
                if (lastChecked != null)
                {
                    // Formatted with a fixed pattern and the en-US culture so the timestamp does
                    // not depend on the device culture; no time zone offset is written.
                    String timeString = lastChecked?.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.GetCultureInfo("en-US"));
                    Logger.CaptureMessage("Updating walklist, last checked on: " + timeString);
                    URL = URL + "?since=" + timeString;
                    if (!string.IsNullOrEmpty(location))
                    {
                        URL = URL + "&location=" + Uri.EscapeDataString(location);
                    }
                }
                else if (!string.IsNullOrEmpty(location))
                {
                    URL = URL + "?location=" + Uri.EscapeDataString(location);
                }
                Logger.CaptureMessage("Walklist URL: " + URL);
                var response = await GetAsync(URL);
                // A 204 counts as failure here even though it is a success code, because there is
                // no body to parse. The caller gets null and the refresh time is not updated.
                if (response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NoContent)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    Walklist walklist = JsonConvert.DeserializeObject<Walklist>(responseString);
                    // Flattens each subject's Other dictionary into OtherString, one "key : value"
                    // line per non-empty value. {Age: "40", Party: ""} becomes "Age : 40" followed
                    // by a newline; null and empty values are skipped.
                    foreach (var subject in walklist.Subjects)
                    {
                        var notesString = new StringBuilder();
                        foreach (var key in subject.Other.Keys)
                        {
                            if (subject.Other[key] != null && subject.Other[key].Length > 0)
                            {
                                notesString.Append(key + " : " + subject.Other[key]).AppendLine();
                            }
                        }
                        subject.OtherString = notesString.ToString();
                    }

                    // Concatenating an empty array adds nothing; it only feeds ToList, which hands
                    // InsertSubjects a List built from the walklist subjects.
                    Subject[] emptySubjects = { };

                    App.WalklistDatabase.InsertSubjects(walklist.Subjects.Concat(emptySubjects).ToList());
                    // Stamped with the device's local time after the insert, so a later
                    // GetWalklistSinceLastCheck for the same location asks only for changes from
                    // this point on.
                    App.SetLastRefreshedWalklist(DateTime.Now, location);

                    Logger.CaptureMessage("Walkist GET successful. Walklist size :" + walklist.Subjects.Count.ToString());
                    return walklist;
                }
                else
                {
                    Logger.CaptureMessage("Walklist GET call failed. Error: " + response.StatusCode.ToString());
                    return null;

                }

            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
                return null;
            }
        }

        return null;
    }
    /// <summary>
    /// Reads the last refresh time saved for this location and passes it on; a null value makes
    /// GetWalklist request the full list.
    /// </summary>
    public Task<Walklist> GetWalklistSinceLastCheck(String location = "")
    {
        var lastChecked = App.GetLastRefreshedWalklist(location);
        return GetWalklist(lastChecked, location);
    }
    /// <summary>
    /// Fetches the list of locations. As with the walklist, a 204 reply counts as failure and gives
    /// null, as do offline and exceptions.
    /// </summary>
    public async Task<LocationList> GetLocationList()
    {
        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Running Location List GET call");
            try
            {
                string URL = Constants.URLS.locationListURL;
                Logger.CaptureMessage("LocationList URL: " + URL);
                var response = await GetAsync(URL);
                if (response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NoContent)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    LocationList locationList = JsonConvert.DeserializeObject<LocationList>(responseString);

                    Logger.CaptureMessage("LocationList GET successful. LocationList size :" + locationList.Locations.Count.ToString());
                    return locationList;
                }
                else
                {
                    Logger.CaptureMessage("LocationList GET call failed. Error: " + response.StatusCode.ToString());
                    return null;

                }

            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Queues and sends a single knock for one subject, wrapped in a Knocks batch of one so it has
    /// the same payload shape as the household overload.
    /// </summary>
    public async Task KnockEvent(Subject subject)
    {
        KnockEventRequest knockEvent = new KnockEventRequest(subject);
        Knocks knocks = new Knocks();
        knocks.knocks.Add(knockEvent);

        Logger.CaptureMessage("Uploading Knock request to ApiRequest table");
        // Saved as UNSYNCED before any network attempt, so an offline device or a failed call
        // still leaves the knock for RequestRunner to send later.
        ApiRequest knockRequest = new ApiRequest(RequestType.PUT, RequestStatus.UNSYNCED, KNOCK, Constants.URLS.knockEventURL, JsonConvert.SerializeObject(knocks), Imei, Authorization);
        App.ApiRequestDatabase.UpsertRequest(knockRequest);

        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Running knock event call on subject " + subject.Hid + " with new status " + subject.Status);
            try
            {
                var response = await PutAsyncEncoded(Constants.URLS.knockEventURL, knocks, true);

                // Row outcomes: a 2xx or 3xx/4xx reply marks the row SYNCED so it is not resent,
                // while a 5xx reply or a thrown exception leaves it UNSYNCED for retry.
                if (response.IsSuccessStatusCode)
                {
                    Logger.CaptureMessage("Knock request successfully uploaded for Subject " + subject.Hid);
                    knockRequest.requestStatus = RequestStatus.SYNCED;
                    App.ApiRequestDatabase.UpsertRequest(knockRequest);
                }
                else if ((int)response.StatusCode > 299 && (int)response.StatusCode < 500)
                {
                    Logger.CaptureMessage("Knock request unsuccessfully submitted > 299 and < 500 for Subject " + subject.Hid);
                    // Marking a 3xx/4xx reply SYNCED takes the row out of the replay queue, so
                    // that knock is not sent again.
                    knockRequest.requestStatus = RequestStatus.SYNCED;
                    App.ApiRequestDatabase.UpsertRequest(knockRequest);
                }
                else
                {
                    Logger.CaptureMessage("Knock Request failed. Error:" + response.StatusCode.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");

            }
        }
        else
        {
            // Nothing else happens offline; the UNSYNCED row stored above carries the knock to
            // RequestRunner.
            Logger.CaptureMessage("No internet Connectivity. Sending request to the Request Queue");
        }



    }

    /// <summary>
    /// Household version: builds one batch from the subjects flagged IsNotCanvassed, then queues
    /// and sends it with the same status rules as the single-subject overload. If no subject
    /// qualifies, an empty batch is still queued and sent.
    /// </summary>
    public async Task KnockEvent(List<Subject> subjects)
    {
        var knocks = new Knocks();
        foreach (var subject in subjects)
        {
            if (subject.IsNotCanvassed)
            {
                knocks.knocks.Add(new KnockEventRequest(subject));
            }
        }

        Logger.CaptureMessage("Uploading Knock request to ApiRequest table");
        ApiRequest knockRequest = new ApiRequest(RequestType.PUT, RequestStatus.UNSYNCED, KNOCK, Constants.URLS.knockEventURL, JsonConvert.SerializeObject(knocks), Imei, Authorization);
        App.ApiRequestDatabase.UpsertRequest(knockRequest);

        if (DeviceHelper.IsConnected())
        {
            // Reads subjects[0] outside the try block, so when online the list must hold at least
            // one subject.
            Logger.CaptureMessage("Running knock event call on household with new status " + subjects[0].Status);
            try
            {
                var response = await PutAsyncEncoded(Constants.URLS.knockEventURL, knocks, true);

                if (response.IsSuccessStatusCode)
                {
                    Logger.CaptureMessage("Knock request successfully uploaded for household");
                    knockRequest.requestStatus = RequestStatus.SYNCED;
                    App.ApiRequestDatabase.UpsertRequest(knockRequest);
                }
                else if ((int)response.StatusCode > 299 && (int)response.StatusCode < 500)
                {
                    Logger.CaptureMessage("Knock request unsuccessfully submitted > 299 and < 500 for household.");
                    knockRequest.requestStatus = RequestStatus.SYNCED;
                    App.ApiRequestDatabase.UpsertRequest(knockRequest);
                }
                else
                {
                    Logger.CaptureMessage("Knock Request failed. Error:" + response.StatusCode.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
            }
        }
        else
        {
            Logger.CaptureMessage("No internet Connectivity. Sending request to the Request Queue");
        }



    }

    /// <summary>
    /// Queues and sends survey answers and returns whether the caller should treat the survey as
    /// saved. true is returned on 2xx, on 412 or 409, when offline and when the call throws; false
    /// is returned on other 3xx/4xx replies and on 5xx.
    /// </summary>
    public async Task<bool> SaveAnswers(PetitionAnswers petitionAnswers)
    {

        Logger.CaptureMessage("Uploading PetitionAnswers request to ApiRequest table");
        // The queued body is serialized in full, including any long answers that PutAsyncEncoded
        // keeps out of the log.
        ApiRequest answerRequest = new ApiRequest(RequestType.PUT, RequestStatus.UNSYNCED, ANSWERS, Constants.URLS.saveAnswersURL, JsonConvert.SerializeObject(petitionAnswers), Imei, Authorization);
        App.ApiRequestDatabase.UpsertRequest(answerRequest);


        if (DeviceHelper.IsConnected())
        {
            try
            {
                var response = await PutAsyncEncoded(Constants.URLS.saveAnswersURL, petitionAnswers, true);

                Logger.CaptureMessage("Saving petition answers and submitting it to the server");
                // Row status: a 2xx, 412, 409 or any other 3xx/4xx reply marks the row SYNCED, and
                // only 5xx replies and exceptions leave it for RequestRunner.
                if (response.IsSuccessStatusCode)
                {
                    Logger.CaptureMessage("Survey successfully submitted with MobileSurveyId " + petitionAnswers.MobileSurveyId);
                    answerRequest.requestStatus = RequestStatus.SYNCED;
                    App.ApiRequestDatabase.UpsertRequest(answerRequest);
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.PreconditionFailed || response.StatusCode == HttpStatusCode.Conflict)
                {
                    // 412 and 409 close the row and report success to the caller, unlike other 4xx
                    // codes, which close the row but return false.
                    Logger.CaptureMessage("Survey unsuccessfully submitted 412 or 409 with MobileSurveyId " + petitionAnswers.MobileSurveyId);
                    answerRequest.requestStatus = RequestStatus.SYNCED;
                    App.ApiRequestDatabase.UpsertRequest(answerRequest);
                    return true;
                }
                else if ((int)response.StatusCode > 299 && (int)response.StatusCode < 500)
                {
                    // The row is closed so it is not replayed, yet the caller is told the save
                    // failed.
                    Logger.CaptureMessage("Survey unsuccessfully submitted > 299 and < 500 with MobileSurveyId " + petitionAnswers.MobileSurveyId);
                    answerRequest.requestStatus = RequestStatus.SYNCED;
                    App.ApiRequestDatabase.UpsertRequest(answerRequest);
                    return false;
                }
                else return false;
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
                // An exception is reported as success because the UNSYNCED row stored above will
                // be replayed by RequestRunner.
                return true;
            }
        }
        else
        {
            Logger.CaptureMessage("No internet Connectivity. Sending answers request to the Request Queue");
            // Offline also returns true; delivery is left to the queued row.
            return true;
        }


    }

    /// <summary>
    /// Asks the server to validate an email. Returns the parsed response on 2xx, and null when
    /// offline, on a non-success status or on an exception, so callers cannot tell these cases
    /// apart.
    /// </summary>
    public async Task<EmailValidationResponse> ValidateEmail(string email)
    {
        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Validating Email field");
            try
            {
                // The address is appended to the URL as-is, with no escaping.
                var response = await GetAsync(Constants.URLS.validateEmailURL + email);
                if (response.IsSuccessStatusCode)
                {
                    Logger.CaptureMessage(response.ReasonPhrase);
                    var responseString = await response.Content.ReadAsStringAsync();
                    EmailValidationResponse emailValidationResponse =
                        JsonConvert.DeserializeObject<EmailValidationResponse>(responseString);
                    return emailValidationResponse;
                }

                Logger.CaptureMessage(response.ReasonPhrase);
                return null;
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
                return null;
            }
        }
        else
        {
            // Offline gives null, the same value as a failed check.
            Logger.CaptureMessage("No network. Phone validation override.");
            return null;
        }
    }

    /// <summary>
    /// Same flow as ValidateEmail for a phone number: the parsed response on 2xx, otherwise null.
    /// </summary>
    public async Task<PhoneValidationResponse> ValidatePhone(string phone)
    {
        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Validating Phone field");
            try
            {
                // The phone value is appended to the URL as-is.
                var response = await GetAsync(Constants.URLS.validatePhoneURL + phone);
                if (response.IsSuccessStatusCode)
                {
                    Logger.CaptureMessage(response.ReasonPhrase);
                    var responseString = await response.Content.ReadAsStringAsync();
                    PhoneValidationResponse phoneValidationResponse =
                        JsonConvert.DeserializeObject<PhoneValidationResponse>(responseString);
                    return phoneValidationResponse;
                }

                Logger.CaptureMessage(response.ReasonPhrase);
                return null;
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
                return null;
            }
        }
        else
        {
            Logger.CaptureMessage("No network. Phone validation override.");
            return null;
        }
    }

    /// <summary>
    /// Captures the current GPS fix, queues it and tries to send it, with the same row rules as the
    /// knock calls. Called from the StartGpsTracking timer.
    /// </summary>
    async Task SaveGpsLocation()
    {

        Logger.CaptureMessage("Uploading GPS request to ApiRequest table");
        // The location is read once and serialized for both the queued row and the live request.
        var gpsLocation = new GpsLocation().GetCurrentGpsLocation();
        ApiRequest gpsRequest = new ApiRequest(RequestType.PUT, RequestStatus.UNSYNCED, GPS, Constants.URLS.trackLocationURL, JsonConvert.SerializeObject(gpsLocation), Imei, Authorization);
        App.ApiRequestDatabase.UpsertRequest(gpsRequest);

        if (DeviceHelper.IsConnected())
        {
            try
            {
                var response = await PutAsyncEncoded(Constants.URLS.trackLocationURL, gpsLocation, true);

                if (response.IsSuccessStatusCode)
                {
                    Logger.CaptureMessage("GPS location sent successfully");
                    gpsRequest.requestStatus = RequestStatus.SYNCED;
                    App.ApiRequestDatabase.UpsertRequest(gpsRequest);

                }
                else if ((int)response.StatusCode > 299 && (int)response.StatusCode < 500)
                {
                    // A 3xx/4xx reply closes the row so the fix is not resent.
                    Logger.CaptureMessage("GPS location unsuccessfully submitted > 299 and < 500");
                    gpsRequest.requestStatus = RequestStatus.SYNCED;
                    App.ApiRequestDatabase.UpsertRequest(gpsRequest);
                }
                else
                {
                    Logger.CaptureMessage("GPS location failed. " + response.ReasonPhrase);
                }
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
            }
        }
        else
        {
            Logger.CaptureMessage("No network for GPS tracking call.");

        }
    }

    /// <summary>
    /// Starts a repeating ten-minute timer. Each tick starts a GPS upload while the logged_in
    /// preference is true; the first tick that finds it false or missing returns false, which stops
    /// that timer. Calling this again starts another, separate timer.
    /// </summary>
    public void StartGpsTracking()
    {
        Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromMinutes(10), () =>
         {
             if (Preferences.ContainsKey("logged_in") && Preferences.Get("logged_in", false))
             {
                 // The upload runs on the thread pool and the task is not awaited, so the callback
                 // returns true without waiting for the send to finish.
                 Task.Run(() => SaveGpsLocation());
                 return true;
             }
             else return false;

         });
    }

    /// <summary>
    /// Checks the when-in-use location permission and prompts only if it is not already granted.
    /// Returns the final status, which may still be a refusal.
    /// </summary>
    public async Task<Microsoft.Maui.ApplicationModel.PermissionStatus> CheckAndRequestLocationPermission()
    {
        var status = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse>();

        if (status != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
        {
            status = await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse>();
        }

        Logger.CaptureMessage("User's requested Location access status: " + status);
        return status;
    }


    /// <summary>
    /// Fetches the report catalogue and stores the names of its top-level JSON properties in the
    /// mobile_reports preference as a JSON array. For {"Daily": {...}, "Weekly": {...}} the stored
    /// value is ["Daily","Weekly"].
    /// </summary>
    public async Task GetListOfAvailableReports()
    {
        List<string> availableReports = new List<string>();
        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Getting list of available mobile reports");
            try
            {
                var response = await GetAsync(Constants.URLS.getReportsURL);
                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    // JObject.Parse needs the body to be a JSON object; an array or invalid JSON
                    // throws and is logged by the catch below.
                    JObject reportObject = JObject.Parse(responseString);
                    if (reportObject != null && reportObject.Count > 0)
                    {
                        foreach (KeyValuePair<string, JToken> reportEntry in reportObject)
                        {
                            Logger.CaptureMessage("Added mobile report : " + reportEntry.Key);
                            availableReports.Add(reportEntry.Key);
                        }
                        // Written only when at least one report exists, so an empty object leaves
                        // any earlier list in place.
                        Preferences.Set("mobile_reports", JsonConvert.SerializeObject(availableReports));
                    }
                    else
                    {
                        Logger.CaptureMessage("No reports found.");
                    }
                }
                else
                {
                    Logger.CaptureMessage("Error in getting mobile reports. Error : " + response.ReasonPhrase);
                }
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
            }
        }
        else
        {
            Logger.CaptureMessage("No Network available. Reports list unavailable.");
        }
    }

    /// <summary>
    /// Downloads a named report as raw text. Returns an empty string when offline, on a non-success
    /// status or on an exception.
    /// </summary>
    public async Task<String> GetMobileReport(String reportName)
    {

        // Removes every "/api" from the configured report URL, so a value ending in
        // .../api/reports/ becomes .../reports/ before the report name is appended.
        String URL = Constants.URLS.mobileReportUrl.Replace("/api", "");
        // Only spaces are escaped, so "Daily Totals" becomes Daily%20Totals and other characters
        // pass into the URL unchanged. reportName must not be null, because Replace runs before
        // the connectivity check and outside the try.
        reportName = reportName.Replace(" ", "%20");
        if (DeviceHelper.IsConnected())
        {
            try
            {
                var response = await GetAsync(URL + reportName);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();

                }

                Logger.CaptureMessage("Mobile Report failed. Error : " + response.ReasonPhrase);
                return "";

            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
                return "";
            }
        }
        else
        {
            Logger.CaptureMessage("No Network. Unable to load report");
            return "";
        }
    }

    /// <summary>
    /// Starts a background download of the PDF named by the petition's PDFStamp script property and
    /// saves it as PetitionPdf.pdf in the app data directory. Returns at once, and does nothing for
    /// a null petition or a missing or empty URL.
    /// </summary>
    public void DownloadResources(Petition petition)
    {

        if (petition != null)
        {
            string pdfUrl = petition.GetStringScriptProperty(Constants.Properties.PDFStamp);
            if (pdfUrl != null && pdfUrl.Length > 0)
            {

                Logger.CaptureMessage("PDF Url : " + pdfUrl);
                Logger.CaptureMessage("Attempting to save file locally.");
                // A new WebClient is created on each call and disposed by its own completion
                // handler, so it is not reused after DownloadDataAsync.
                System.Net.WebClient webClient = new System.Net.WebClient();
                webClient.DownloadDataCompleted += (s, e) =>
                {
                    try
                    {
                        // Reading Result throws if the download failed or was cancelled; the catch
                        // below logs that case and no file is written.
                        var bytes = e.Result; // get the downloaded data
                        string localFilename = "PetitionPdf.pdf";
                        string? localPath = Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory;
                        // Overwrites any earlier PetitionPdf.pdf in place.
                        System.IO.File.WriteAllBytes(Path.Combine(localPath, localFilename), bytes); // writes to local storage
                        Logger.CaptureMessage("PDF Download status : " + e.Result);
                    }
                    catch (Exception ex)
                    {
                        Logger.CaptureException(ex, "DownloadResources : " + ex.Message);
                    }
                    finally
                    {
                        webClient.Dispose();
                    }
                };
                // new Uri throws on a malformed address, and this line is outside any try, so that
                // exception reaches the caller.
                var url = new Uri(pdfUrl);
                webClient.DownloadDataAsync(url);
            }
        }
    }
    /// <summary>
    /// Posts a chat history request as JSON and returns the parsed messages, or null when offline,
    /// on a non-success status or on an exception.
    /// </summary>
    public async Task<TextMessages> GetTextMessages(ChatMessageRequest messageRequest)
    {
        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Running Chat History POST call");
            try
            {

                var response = await PostAsyncEncoded(Constants.URLS.getChatHistoryUrl, messageRequest, true);
                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<TextMessages>(responseString);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Posts a chat message and returns the raw response body. A non-success status gives an empty
    /// string, while offline or an exception gives null, so callers can tell a server refusal from
    /// a failed connection.
    /// </summary>
    public async Task<string> SendTextMessage(ChatMessageRequest messageRequest)
    {
        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Running Chat History POST call");
            try
            {

                var response = await PostAsyncEncoded(Constants.URLS.sendChatMessageUrl, messageRequest, true);
                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    return responseString;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Queues a login event and sends it, with the same row rules as the knock calls.
    /// </summary>
    public async Task Login()
    {
        Logger.CaptureMessage("Uploading login event request to ApiRequest table");
        var login = new EventInfo().GetCurrentEventInfo();
        ApiRequest loginRequest = new ApiRequest(RequestType.PUT, RequestStatus.UNSYNCED, LOGIN, Constants.URLS.loginURL, JsonConvert.SerializeObject(login), Imei, Authorization);
        App.ApiRequestDatabase.UpsertRequest(loginRequest);
        // There is no offline log line here; when offline the UNSYNCED row alone carries the event
        // to RequestRunner.
        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Running login request.");

            try
            {
                var response = await PutAsyncEncoded(Constants.URLS.loginURL, login, true);

                if (response.IsSuccessStatusCode)
                {
                    loginRequest.requestStatus = RequestStatus.SYNCED;
                    App.ApiRequestDatabase.UpsertRequest(loginRequest);
                    Logger.CaptureMessage("Successfully logged in.");
                }
                else if ((int)response.StatusCode > 299 && (int)response.StatusCode < 500)
                {
                    Logger.CaptureMessage("Login unsuccessfully submitted > 299 and < 500");
                    loginRequest.requestStatus = RequestStatus.SYNCED;
                    App.ApiRequestDatabase.UpsertRequest(loginRequest);
                }
                else
                {
                    Logger.CaptureMessage("Login Error. " + response.ReasonPhrase);
                }
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");

            }
        }
    }

    /// <summary>
    /// Posts sale data as JSON and returns the parsed reply. Nothing is queued, so offline,
    /// non-success and exception all return null and the sale is not retried.
    /// </summary>
    public async Task<ExecuteSaleResponse> ExecuteSale(ExecuteSaleData saleData)
    {
        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Running Execute Sale call");
            try
            {
                var response = await PostAsyncEncoded(Constants.URLS.executeSaleURL, saleData, true);
                if (response.IsSuccessStatusCode)
                {
                    Logger.CaptureMessage("ExecuteSale successful.");
                    var responseString = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<ExecuteSaleResponse>(responseString);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Sends the response object, wrapped in an IngenicoResponseContainer, as a JSON PUT. It is not
    /// queued, returns nothing, and only logs success or failure.
    /// </summary>
    public async Task SaveIngenicoResponse(IngenicoResponse response)
    {
        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Running SaveIngenicoResponse call");
            try
            {
                var ingenicoResponse = new IngenicoResponseContainer
                {
                    IngenicoResponse = response
                };

                var httpResponse = await PutAsyncEncoded(Constants.URLS.ingenicoResponseURL, ingenicoResponse, true);

                if (httpResponse.IsSuccessStatusCode)
                {
                    Logger.CaptureMessage("SaveIngenicoResponse successful.");
                }
                else
                {
                    Logger.CaptureMessage($"SaveIngenicoResponse was not successful: {httpResponse.StatusCode}");
                }
            }
            catch (Exception e)
            {
                Logger.CaptureException(e, "Network error. Could not connect to remote host.");
            }
        }
    }

    /// <summary>
    /// Searches subjects on the server by name, city, ZIP and address. Returns the parsed results
    /// on 2xx with a body, and an empty list on 204, on a failure status, when offline or on an
    /// exception.
    /// </summary>
    public async Task<List<Subject>> SearchForSubjects(string firstName, string lastName, string city, string zip, string address)
    {
        if (DeviceHelper.IsConnected())
        {
            Logger.CaptureMessage("Runnning Subjects GET call");
            try
            {
                // Each value is trimmed and URL-encoded. A null first name, city, ZIP or address
                // skips Trim through ?., but lastName has no such guard, so a null last name
                // throws here and ends in the catch with an empty list.
                firstName = System.Web.HttpUtility.UrlEncode(firstName?.Trim());
                lastName = System.Web.HttpUtility.UrlEncode(lastName.Trim());
                city = System.Web.HttpUtility.UrlEncode(city?.Trim());
                zip = System.Web.HttpUtility.UrlEncode(zip?.Trim());
                address = System.Web.HttpUtility.UrlEncode(address?.Trim());

                // All five parameters are written into the query every time, even when a value is
                // empty.
                string uri = $"{Constants.URLS.subjectLookupURL}?lastname={lastName}&firstname={firstName}&city={city}&ZIP={zip}&address={address}";

                Logger.CaptureMessage("Subjects URL: " + uri);

                // ResponseHeadersRead completes once the headers arrive; the body is read only
                // after the status checks, and the using declaration disposes the response when
                // the method exits.
                using var response = await SendAsync(new HttpRequestMessage(HttpMethod.Get, uri), HttpCompletionOption.ResponseHeadersRead, CancellationToken.None, true);

                Logger.CaptureMessage($"Subjects GET call returned: {response.StatusCode}");

                if (response.IsSuccessStatusCode)
                {
                    Logger.CaptureMessage("Subjects GET successful");
                    // A 204 counts as success but has no body, so an empty list is returned before
                    // any parsing.
                    if (response.StatusCode == HttpStatusCode.NoContent)
                    {
                        return new List<Subject>();
                    }

                    string responseString = await response.Content.ReadAsStringAsync();
                    Logger.CaptureMessage(responseString);

                    return JsonConvert.DeserializeObject<List<Subject>>(responseString);
                }
                else
                {
                    Logger.CaptureMessage("Subjects GET failed. Returning empty list");

                    return new List<Subject>();
                }

            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Network error. Could not connect to remote host. " + ex);

                return new List<Subject>();
            }
        }

        return new List<Subject>();
    }

    /**
     * This is a hack to handle Iranian Persian calendar. Device reporting API does not handle this correcty.
     *
     */
    private void fixupData(ApiRequest apiRequest)
    {
        // Only bodies containing the literal text 1403 are touched. The whole body is parsed as
        // JSON, three date fields are rewritten in place, and the result is serialized back into
        // requestBody even when no field changed.
        if (!string.IsNullOrEmpty(apiRequest.requestBody) && apiRequest.requestBody.Contains("1403"))
        {
            // dynamic access reads the fields without a model type. Each field sits in its own
            // try, so a missing or non-string field fails quietly there and the other fields are
            // still processed.
            dynamic item = JsonConvert.DeserializeObject(apiRequest.requestBody);
            try
            {
                string str = item.SurveyElapsedTime.SurveyEndTime;
                if (str.Contains("-1403"))
                {
                    // Parses with the fa-IR culture and writes the value back in the "MM-dd-yyyy,
                    // HH:mm:ss" pattern using the en-US culture.
                    DateTime dt = Convert.ToDateTime(str, new CultureInfo("fa-IR"));
                    item.SurveyElapsedTime.SurveyEndTime = dt.ToString("MM-dd-yyyy, HH:mm:ss", CultureInfo.GetCultureInfo("en-US"));
                }
            }
            catch (Exception)
            {
            }
            try
            {
                string str = item.SurveyElapsedTime.SurveyStartTime;
                if (str.Contains("-1403"))
                {
                    DateTime dt = Convert.ToDateTime(str, new CultureInfo("fa-IR"));
                    item.SurveyElapsedTime.SurveyStartTime = dt.ToString("MM-dd-yyyy, HH:mm:ss", CultureInfo.GetCultureInfo("en-US"));
                }
            }
            catch (Exception)
            {
            }
            try
            {

                string str = item.Time;
                // Time is handled in two ways. A value that starts with the marker is parsed from
                // its first 19 characters after T is replaced by a space; a value containing /1403
                // is parsed whole. Both are written back in yyyy-MM-dd'T'HH:mm:ss form.
                if (str.StartsWith("1403"))
                {
                    // Substring(0, 19) needs at least 19 characters. The text after those 19
                    // characters, str[19..], is appended to the output format string.
                    DateTime dt = Convert.ToDateTime(str.Replace("T", " ").Substring(0, 19), new CultureInfo("fa-IR"));
                    item.Time = dt.ToString("yyyy-MM-dd'T'HH:mm:ss" + str[19..], CultureInfo.GetCultureInfo("en-US"));
                }
                else if (str.Contains("/1403"))
                {
                    DateTime dt = Convert.ToDateTime(str, new CultureInfo("fa-IR"));
                    item.Time = dt.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.GetCultureInfo("en-US"));
                }
            }
            catch (Exception)
            {
            }
            // The rewritten body stays on the in-memory ApiRequest and reaches the database only
            // if RequestRunner later upserts the row.
            apiRequest.requestBody = JsonConvert.SerializeObject(item);
        }
    }

    /// <summary>
    /// Replays every UNSYNCED ApiRequest one at a time, in the order GetUnsyncedRequests returns
    /// them. Each row is sent with its own stored token and device id and is marked SYNCED on a 2xx
    /// or 3xx/4xx reply; 5xx replies, exceptions and offline skips leave it for the next run. Rows
    /// whose request type or kind has no branch below are left untouched.
    /// </summary>
    public async Task RequestRunner()
    {
        List<ApiRequest> unSyncedRequests = App.ApiRequestDatabase.GetUnsyncedRequests();
        Logger.CaptureMessage("Running Unsynced requests. Total requests in queue : " + unSyncedRequests.Count);
        foreach (var apiRequest in unSyncedRequests)
        {
            // Runs on every row before dispatch, so the body sent below is the possibly rewritten
            // one.
            fixupData(apiRequest);
            if (apiRequest.requestType == RequestType.POST)
            {
                if (apiRequest.type == AUTH)
                {
                    // Headers come from the row rather than the current preferences, and the send
                    // below passes false so SetOauthHeaders does not overwrite them.
                    setAuthenticationHeaders(apiRequest);
                    try
                    {
                        // This branch has no connectivity check, unlike the PUT branches. The body
                        // is deserialized as an OAuthRequest, so PostAsyncEncoded sends it as a
                        // form.
                        var response = await PostAsyncEncoded(apiRequest.requestUrl, JsonConvert.DeserializeObject<OAuthRequest>(apiRequest.requestBody), false);
                        if (response.IsSuccessStatusCode)
                        {
                            apiRequest.requestStatus = RequestStatus.SYNCED;
                            App.ApiRequestDatabase.UpsertRequest(apiRequest);
                        }
                        else if ((int)response.StatusCode > 299 && (int)response.StatusCode < 500)
                        {
                            apiRequest.requestStatus = RequestStatus.SYNCED;
                            App.ApiRequestDatabase.UpsertRequest(apiRequest);
                        }


                    }
                    catch (Exception ex)
                    {
                        Logger.CaptureException(ex, "Network error. Could not connect to remote host.");

                    }
                }

            }
            else if (apiRequest.requestType == RequestType.PUT)
            {
                // Each PUT kind below is a separate if, but a row has one type, so at most one
                // branch runs per row.
                if (apiRequest.type == KNOCK)
                {
                    setAuthenticationHeaders(apiRequest);
                    Logger.CaptureMessage("Running RPS Request - Knock");
                    // Offline rows are skipped and stay UNSYNCED.
                    if (DeviceHelper.IsConnected())
                    {
                        try
                        {
                            var response = await PutAsyncEncoded(apiRequest.requestUrl, JsonConvert.DeserializeObject<Knocks>(apiRequest.requestBody), false);
                            if (response.IsSuccessStatusCode)
                            {
                                Logger.CaptureMessage("RPS Knock request successful. Updating database.");
                                apiRequest.requestStatus = RequestStatus.SYNCED;
                                App.ApiRequestDatabase.UpsertRequest(apiRequest);
                            }
                            else if ((int)response.StatusCode > 299 && (int)response.StatusCode < 500)
                            {
                                // A 3xx/4xx reply closes the row, logged at error level, so a
                                // rejected knock leaves the queue.
                                Logger.CaptureMessage("RPS Knock request unsuccessful due to duplicate or bad request", LogLevel.Error);
                                apiRequest.requestStatus = RequestStatus.SYNCED;
                                App.ApiRequestDatabase.UpsertRequest(apiRequest);
                            }
                            else
                            {
                                Logger.CaptureMessage("RPS Knock Request failed. Error " + response.StatusCode.ToString(), LogLevel.Error);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.CaptureException(ex, "Network error. Could not connect to remote host.");

                        }
                    }
                }
                if (apiRequest.type == ANSWERS)
                {
                    setAuthenticationHeaders(apiRequest);
                    Logger.CaptureMessage("Running RPS request - SaveAnswer");
                    if (DeviceHelper.IsConnected())
                    {
                        try
                        {
                            var response = await PutAsyncEncoded(apiRequest.requestUrl, JsonConvert.DeserializeObject<PetitionAnswers>(apiRequest.requestBody), false);
                            if (response.IsSuccessStatusCode)
                            {
                                Logger.CaptureMessage("RPS SaveAnswer request successful. Updating database.");
                                apiRequest.requestStatus = RequestStatus.SYNCED;
                                App.ApiRequestDatabase.UpsertRequest(apiRequest);
                            }
                            else if ((int)response.StatusCode > 299 && (int)response.StatusCode < 500)
                            {
                                Logger.CaptureMessage("RPS SaveAnswer request unsuccessful due to duplicate or bad request", LogLevel.Error);
                                // The response body is read and logged only for answers, in both
                                // the 3xx/4xx and the 5xx case.
                                Logger.CaptureMessage(await response.Content.ReadAsStringAsync(), LogLevel.Error);
                                apiRequest.requestStatus = RequestStatus.SYNCED;
                                App.ApiRequestDatabase.UpsertRequest(apiRequest);
                            }
                            else
                            {
                                Logger.CaptureMessage("RPS SaveAnswer Request failed. Error " + response.StatusCode.ToString(), LogLevel.Error);
                                Logger.CaptureMessage(await response.Content.ReadAsStringAsync(), LogLevel.Error);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.CaptureException(ex, "Network error. Could not connect to remote host.");

                        }
                    }
                }

                // Logout, login and GPS rows replay the same way, deserializing the body as
                // EventInfo or GpsLocation before resending it as JSON.
                if (apiRequest.type == LOGOUT)
                {
                    setAuthenticationHeaders(apiRequest);
                    Logger.CaptureMessage("Running RPS request - Logout");
                    if (DeviceHelper.IsConnected())
                    {
                        try
                        {
                            var response = await PutAsyncEncoded(apiRequest.requestUrl, JsonConvert.DeserializeObject<EventInfo>(apiRequest.requestBody), false);
                            if (response.IsSuccessStatusCode)
                            {
                                Logger.CaptureMessage("RPS Logout request successful. Updating database.");
                                apiRequest.requestStatus = RequestStatus.SYNCED;
                                App.ApiRequestDatabase.UpsertRequest(apiRequest);
                            }
                            else if ((int)response.StatusCode > 299 && (int)response.StatusCode < 500)
                            {
                                // Here a 3xx/4xx reply closes a logout row, whereas the live
                                // Logout call leaves such a row UNSYNCED.
                                Logger.CaptureMessage("RPS Logout request unsuccessful due to duplicate or bad request");
                                apiRequest.requestStatus = RequestStatus.SYNCED;
                                App.ApiRequestDatabase.UpsertRequest(apiRequest);

                            }
                            else
                            {
                                Logger.CaptureMessage("RPS Logout Request failed. Error " + response.StatusCode.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.CaptureException(ex, "Network error. Could not connect to remote host.");

                        }
                    }
                }

                if (apiRequest.type == LOGIN)
                {
                    setAuthenticationHeaders(apiRequest);
                    Logger.CaptureMessage("Running RPS request - Login");
                    if (DeviceHelper.IsConnected())
                    {
                        try
                        {
                            var response = await PutAsyncEncoded(apiRequest.requestUrl, JsonConvert.DeserializeObject<EventInfo>(apiRequest.requestBody), false);
                            if (response.IsSuccessStatusCode)
                            {
                                Logger.CaptureMessage("RPS Login request successful. Updating database.");
                                apiRequest.requestStatus = RequestStatus.SYNCED;
                                App.ApiRequestDatabase.UpsertRequest(apiRequest);
                            }
                            else if ((int)response.StatusCode > 299 && (int)response.StatusCode < 500)
                            {
                                Logger.CaptureMessage("RPS Login request unsuccessful due to duplicate or bad request");
                                apiRequest.requestStatus = RequestStatus.SYNCED;
                                App.ApiRequestDatabase.UpsertRequest(apiRequest);

                            }
                            else
                            {
                                Logger.CaptureMessage("RPS Login Request failed. Error " + response.StatusCode.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.CaptureException(ex, "Network error. Could not connect to remote host.");

                        }
                    }
                }

                if (apiRequest.type == GPS)
                {
                    setAuthenticationHeaders(apiRequest);
                    Logger.CaptureMessage("Running RPS request - GPS");
                    if (DeviceHelper.IsConnected())
                    {
                        try
                        {
                            var response = await PutAsyncEncoded(apiRequest.requestUrl, JsonConvert.DeserializeObject<GpsLocation>(apiRequest.requestBody), false);
                            if (response.IsSuccessStatusCode)
                            {
                                Logger.CaptureMessage("RPS Gps tracking request successful. Updating database.");
                                apiRequest.requestStatus = RequestStatus.SYNCED;
                                App.ApiRequestDatabase.UpsertRequest(apiRequest);
                            }
                            else if ((int)response.StatusCode > 299 && (int)response.StatusCode < 500)
                            {
                                Logger.CaptureMessage("RPS Gps tracking request unsuccessful due to duplicate or bad request");
                                apiRequest.requestStatus = RequestStatus.SYNCED;
                                App.ApiRequestDatabase.UpsertRequest(apiRequest);

                            }
                            else
                            {
                                Logger.CaptureMessage("RPS Gps tracking Request failed. Error " + response.StatusCode.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.CaptureException(ex, "Network error. Could not connect to remote host.");

                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Sets the shared client's headers from a queued row: the Bearer token through
    /// AuthenticationHeaderValue, the row's imei, a JSON Accept, and Connection: close. They stay
    /// in place until the next SetOauthHeaders or setAuthenticationHeaders call clears them.
    /// </summary>
    private void setAuthenticationHeaders(ApiRequest apiRequest)
    {
        // Clearing first keeps headers from the previous row or live call from being sent
        // alongside the new ones.
        client.DefaultRequestHeaders.Clear();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiRequest.authorization);
        client.DefaultRequestHeaders.Add("imei", apiRequest.imei);
        client.DefaultRequestHeaders.Add("Accept", "application/json");
        client.DefaultRequestHeaders.Add("Connection", "close");

    }
    /// <summary>
    /// POSTs content to uri. An OAuthRequest goes as application/x-www-form-urlencoded and anything
    /// else as UTF-8 JSON; the form branch writes nothing to the log, while the JSON branch logs
    /// the full body.
    /// </summary>
    Task<HttpResponseMessage> PostAsyncEncoded(string uri, object content, bool shouldSetHeaders = true)
    {

        if (content is OAuthRequest)
        {
            // Round-trips through JSON to turn the object's properties into name/value string
            // pairs for FormUrlEncodedContent, so the object must serialize to flat pairs.
            var simpleObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(content));
            return SendAsync(new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = new FormUrlEncodedContent(simpleObject)
            }, shouldSetHeaders);
        }

        string sendPostString = JsonConvert.SerializeObject(content);
        Logger.CaptureMessage("POST request: " + sendPostString);
        return SendAsync(new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = new StringContent(sendPostString,
                                    Encoding.UTF8,
                                    "application/json")
        }, shouldSetHeaders);
    }

    /// <summary>
    /// Shorthand that waits for the full response body before the task completes.
    /// </summary>
    Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, bool shouldSetHeaders = true)
    {
        return SendAsync(request, HttpCompletionOption.ResponseContentRead, CancellationToken.None, shouldSetHeaders);
    }

    /// <summary>
    /// GET that carries a JSON body and applies the current preference headers.
    /// </summary>
    Task<HttpResponseMessage> GetAsyncEncoded(string uri, object content)
    {
        string sendPostString = JsonConvert.SerializeObject(content);
        return SendAsync(new HttpRequestMessage(HttpMethod.Get, uri)
        {
            Content = new StringContent(sendPostString,
                                    Encoding.UTF8,
                                    "application/json")
        });
    }



    /// <summary>
    /// PUTs content as UTF-8 JSON. For PetitionAnswers, the logged copy replaces any answer longer
    /// than 1024 characters with a placeholder and then restores the originals. The body actually
    /// sent is serialized before that, so it keeps every answer in full.
    /// </summary>
    Task<HttpResponseMessage> PutAsyncEncoded(string uri, object content, bool shouldSetHeaders = true)
    {
        // Serialized before any answers are swapped, which is why the request body is unaffected
        // by the log-only substitution below.
        string sendPostString = JsonConvert.SerializeObject(content);
        if (content is PetitionAnswers petitionAnswers)
        {
            string simpleObject = string.Empty;
            Dictionary<QuestionAnswer, string> questionKeyValuePair = new Dictionary<QuestionAnswer, string>();

            foreach (QuestionAnswer qa in petitionAnswers.Answers)
            {
                // With ?., a null answer compares as false and is skipped; an answer of exactly
                // 1024 characters is kept, and one of 1025 is replaced.
                if (qa.Answer?.Length > 1024)
                {
                    // Save key value pair for reuse
                    questionKeyValuePair.Add(qa, qa.Answer.ToString());
                    // The caller's QuestionAnswer objects are changed only until the loop after
                    // the log line writes the saved text back.
                    qa.Answer = "~Excluding photos~";
                }
            }

            simpleObject = JsonConvert.SerializeObject(petitionAnswers);
            Logger.CaptureMessage("PUT request: " + simpleObject);

            // Replace original Answers if needed
            foreach (KeyValuePair<QuestionAnswer, string> qaPair in questionKeyValuePair)
                qaPair.Key.Answer = qaPair.Value;
        }
        else
        {
            Logger.CaptureMessage("PUT request: " + sendPostString);
        }




        // Sends sendPostString, the full serialization taken before the substitution.
        return SendAsync(new HttpRequestMessage(HttpMethod.Put, uri)
        {
            Content = new StringContent(sendPostString,
                                    Encoding.UTF8,
                                    "application/json")
        }, shouldSetHeaders);
    }

    /// <summary>
    /// GET with headers rebuilt from the current Authorization and Imei.
    /// </summary>
    Task<HttpResponseMessage> GetAsync(string uri)
    {
        return SendAsync(new HttpRequestMessage(HttpMethod.Get, uri), true);
    }

    /// <summary>
    /// Central send: optionally rebuilds the preference-based headers, then hands the request to
    /// the shared client. Returns null instead of a task when the client or the request is null.
    /// </summary>
    Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption option, CancellationToken cToken, bool shouldSetHeaders = true)
    {
        if (client != null && request != null)
        {
            if (shouldSetHeaders)
            {
                SetOauthHeaders();
            }
            return client.SendAsync(request, option, cToken);
        }
        else
            return null;
    }

    /// <summary>
    /// Rebuilds the shared client's headers from the persisted settings: a JSON Accept,
    /// Authorization as "Bearer " followed by the stored token, and the imei value.
    /// </summary>
    void SetOauthHeaders()
    {
        if (client == null)
            client = new HttpClient();
        // Clearing first removes whatever setAuthenticationHeaders or an earlier call left,
        // including Connection: close.
        client.DefaultRequestHeaders.Clear();
        client.DefaultRequestHeaders.Add("Accept", "application/json");
        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + Authorization);
        client.DefaultRequestHeaders.Add("imei", Imei);
    }

}
