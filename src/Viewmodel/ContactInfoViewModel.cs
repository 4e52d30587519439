/*
 * Drives a contact-info form: it decides which name, address, phone and date fields are shown and
 * what their hints say, prefills them, and on submit writes them into the shared PetitionAnswers
 * and the active Subject before checking them. The constructor runs setup in a fixed order.
 * Visibility and the magic-question wrappers come first, then the email flag, then hints, then
 * prefill, because prefill reads IsEmailMagic and loads the wrappers. Values come from the Subject
 * when it has a positive Hid, otherwise from earlier answers, and can be replaced by GPS or a
 * search popup. ValidateContactInfo saves answers, updates the subject, then runs local and remote
 * checks, letting the user override soft failures. The nested ContactInfoQuestion binds each magic
 * question's answer to the view and converts it to and from QuestionAnswer.
 */
using TalviBex.Model;
using TalviBex.Utils;
using CommunityToolkit.Maui.Alerts;
using TalviBex.View.QuestionViews;
using Microsoft.Extensions.Logging;
using Sentry;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using static TalviBex.Model.Constants;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using TalviBex.Utils.Extensions;

namespace TalviBex.Viewmodel;

/// <summary>
/// Field values, hints and visibility flags are all bindable properties raised through SetProperty,
/// so every assignment in the setup and autofill methods updates the view directly.
/// </summary>
public class ContactInfoViewModel : QuestionsViewModel
{
    /// <summary>
    /// The order of the calls below matters: PrefillAnswersIfAny checks IsEmailMagic, set by
    /// SetupEmailQuestion, and loads MagicContactInfoQuestions, built by SetupContactInfoQuestions,
    /// so prefill must stay last.
    /// </summary>
    public ContactInfoViewModel(PetitionAnswers SurveyAnswers) : base(null)
    {
        this.SurveyAnswers = SurveyAnswers;
        SetupContactInfoQuestions();
        SetupEmailQuestion();
        SetupFieldHints();
        PrefillAnswersIfAny(SurveyAnswers.Subject);
    }

    private void SetupContactInfoQuestions()
    {
        // This list is used only for the two log messages below; the visible fields come from
        // GetContactInfoQuestiona instead.
        List<Question> magicQuestions = GlobalPetition.Questions
                                                        .Where(x => x.Magic)
                                                        .OrderBy(x => x.Order)
                                                        .ToList();

        Logger.CaptureMessage("MAGIC QUESTIONS ARE:", LogLevel.Information);
        Logger.CaptureMessage(JsonConvert.SerializeObject(magicQuestions), LogLevel.Information);

        // Each contact question switches on the visibility flag of the field it matches. A
        // question that matches none leaves every flag as it was, and flags start at "false".
        foreach (Question question in GlobalPetition.GetContactInfoQuestiona())
        {
            if (question.IsFirstName())
            {
                FirstNameVisible = "true";
            }
            if (question.IsLastName())
            {
                LastNameVisible = "true";
            }
            if (question.IsAddress())
            {
                AddressVisible = "true";
            }
            if (question.IsAddress2())
            {
                Address2Visible = "true";
            }
            if (question.IsCity())
            {
                CityVisible = "true";
            }
            if (question.IsState())
            {
                StateVisible = "true";
            }
            if (question.IsZip())
            {
                ZipVisible = "true";
            }
            if (question.IsHomePhone())
            {
                HomePhoneVisible = "true";
            }
            if (question.IsCellPhone())
            {
                CellPhoneVisible = "true";
            }
            if (question.IsDateOfBirth())
            {
                DateVisible = "true";
            }

            // The name row is hidden only when neither name field is shown. Once set to "false" it
            // is never set back in this loop, which is safe because the name flags only ever turn
            // on.
            if (FirstNameVisible.Equals("false") && LastNameVisible.Equals("false"))
            {
                NameContainerVisible = "false";
            }

            // The address row stays visible if any one of the five address parts is shown. For
            // example, a petition with only a Zip question keeps the row visible with a single
            // field in it.
            AddressContainerVisible = AddressVisible.Equals("false") && Address2Visible.Equals("false") && CityVisible.Equals("false") && StateVisible.Equals("false") && ZipVisible.Equals("false")
                ? "false" : "true";

            // With both phones on screen, the home phone keyboard's return key moves to the next
            // field instead of finishing input.
            if(HomePhoneVisible.Equals("true") && CellPhoneVisible.Equals("true"))
            {
                HomePhoneReturnType = ReturnType.Next;
            }
        }

        // Each wrapper shares SurveyAnswers, so its Save and Load read and write the same answer
        // store that this view model uses for the built-in fields.
        MagicContactInfoQuestions = GlobalPetition.GetMagicContactInfoQuestions()
                                                    .Select(x => new ContactInfoQuestion(x, GlobalPetition, SurveyAnswers))
                                                    .ToList();
    }

    /// <summary>
    /// Hints start in English and are overwritten only when the survey language is Spanish and a
    /// translated title exists. A question with no translation keeps its English hint.
    /// </summary>
    private void SetupFieldHints()
    {
        // The email hint changes only if an email question appears in this list; otherwise it
        // stays "Email" even in Spanish.
        var contactInfoQuestions = GlobalPetition.GetContactInfoQuestiona();
        FirstNameHint = "First Name";
        LastNameHint = "Last Name";
        AddressHint = "Street Address";
        Address2Hint = "Apartment";
        CityHint = "City";
        StateHint = "State";
        ZipHint = "Zip";
        HomePhoneHint = "Home Phone";
        CellPhoneHint = "Cell Phone";
        EmailHint = "Email";
        DateHint = "Date of Birth";

        if (SurveyAnswers.Language.Equals(Constants.Language.Spanish))
        {
            foreach (var question in contactInfoQuestions)
            {
                var spanishTitle = GlobalPetition.GetTranslatedTitleForQuestion(question);

                if (question.IsFirstName() && spanishTitle != null)
                {
                    FirstNameHint = spanishTitle;
                }
                if (question.IsLastName() && spanishTitle != null)
                {
                    LastNameHint = spanishTitle;
                }
                if (question.IsAddress() && spanishTitle != null)
                {
                    AddressHint = spanishTitle;
                }
                if (question.IsAddress2() && spanishTitle != null)
                {
                    Address2Hint = spanishTitle;
                }
                if (question.IsCity() && spanishTitle != null)
                {
                    CityHint = spanishTitle;
                }
                if (question.IsState() && spanishTitle != null)
                {
                    StateHint = spanishTitle;
                }
                if (question.IsZip() && spanishTitle != null)
                {
                    ZipHint = spanishTitle;
                }
                if (question.IsHomePhone() && spanishTitle != null)
                {
                    HomePhoneHint = spanishTitle;
                }
                if (question.IsCellPhone() && spanishTitle != null)
                {
                    CellPhoneHint = spanishTitle;
                }
                if (question.IsEmail() && spanishTitle != null)
                {
                    EmailHint = spanishTitle;
                }
                if (question.IsDateOfBirth() && spanishTitle != null)
                {
                    DateHint = spanishTitle;
                }
               
            }
        }
    }

    /// <summary>
    /// Field values start empty rather than null because later code calls Length on them.
    /// </summary>
    private bool isEmailMagic;
    private string firstName = "";
    private string lastName = "";
    private string address = "";
    private string address2 = "";
    private string city = "";
    private string state = "";
    private string zip = "";
    private string homePhone = "";
    private string cellPhone = "";
    private string firstNameHint = "";
    private string lastNameHint = "";
    private string addressHint = "";
    private string address2Hint = "";
    private string cityHint = "";
    private string stateHint = "";
    private string zipHint = "";
    private string homePhoneHint = "";
    private string cellPhoneHint = "";
    private string emailHint = "";
    private string dateHint = "";
    private string email = "";
    /// <summary>
    /// Individual fields start hidden until a matching question turns them on, while the two
    /// container rows start visible and are turned off only by the checks in
    /// SetupContactInfoQuestions.
    /// </summary>
    private string firstNameVisible = "false";
    private string lastNameVisible = "false";
    private string addressVisible = "false";
    private string address2Visible = "false";
    private string cityVisible = "false";
    private string stateVisible = "false";
    private string zipVisible = "false";
    private string homePhoneVisible = "false";
    private string cellPhoneVisible = "false";
    private string dateVisible = "false";
    private string nameContainerVisible = "true";
    private string addressContainerVisible = "true";
    private string date = "";
    private List<ContactInfoQuestion> magicContactInfoQuestions = new List<ContactInfoQuestion>();
    /// <summary>
    /// Both return types default to Done, and setup moves them to Next when another field follows.
    /// </summary>
    private ReturnType homePhoneReturnType = ReturnType.Done;
    private ReturnType cellPhoneReturnType = ReturnType.Done;

    /// <summary>
    /// Returns true when answers are saved and either pass the checks or the user picks "Continue
    /// Anyway". It returns false on a missing required value, a failed date of birth or "Cancel".
    /// Answers written before a failure stay in SurveyAnswers.
    /// </summary>
    public async Task<bool> ValidateContactInfo()
    {
        List<Question> questions = GlobalPetition.GetContactInfoQuestiona();
        // Every question passed to the lookup below must carry one of these variable keys, or the
        // dictionary indexer throws KeyNotFoundException.
        Dictionary<string, string> questionValueMap = new Dictionary<string, string>
        {
            ["$FIRST_NAME"] = FirstName,
            ["$LAST_NAME"] = LastName,
            ["$ADDRESS"] = Address,
            ["$APARTMENT"] = Address2,
            ["$CITY"] = City,
            ["$STATE"] = State,
            ["$ZIP"] = Zip,
            ["$HOME"] = HomePhone,
            ["$CELL"] = CellPhone,
            ["$EMAIL"] = Email,
            ["$DATE_OF_BIRTH"] = Date
        };

        // This is the same list object, not a copy, so adding the email question here also adds it
        // to questions.
        List<Question> questionswithEmail = questions;
        // The email question is found by its exact title "Email", not by its variable.
        var questionForEmail = GlobalPetition.Questions.Find(q => q.Title == "Email");
        if (questionForEmail != null && IsEmailMagic)
        {
            questionswithEmail.Add(questionForEmail);
        }

        // Select is lazy, so each Any call and the foreach below rebuild the fields from the map;
        // the values do not change in between.
        var validatableFields = questionswithEmail.Select(x => new ValidatableField(x, questionValueMap[x.Variable]));

        bool answersSaved = false;
        // When the configuration does not demand every required field, one filled required field
        // is enough. For example, with First Name and Email required and only Email filled, all
        // fields, including blank ones, are saved. With neither filled, a toast reads "You must
        // fill in at least one of these fields: First Name, Email".
        if (!Constants.CurrentUrlConfiguration.AllRequiredContactInfoFieldsMustBeFilled)
        {
            // If no field is required at all, this block is skipped and the per-field path below
            // saves the values instead.
            if (validatableFields.Any(x => x.IsRequired))
            {
                if (validatableFields.Any(x => x.IsRequired && x.HasValue))
                {
                    foreach (var field in validatableFields)
                    {
                        Logger.CaptureMessage($"Saving answer '{field.Value}' for question '{field.Title}'", LogLevel.Information);
                        SurveyAnswers.UpsertAnswer(field.Answer);
                    }
                    answersSaved = true;
                }
                else
                {
                    var titles = string.Join(", ", validatableFields.Where(x => x.IsRequired).Select(x => x.Title));
                    var requiredMessage = "You must fill in at least one of these fields: " + titles;
                    Logger.CaptureMessage(requiredMessage, LogLevel.Information);
                    ShowToast(requiredMessage);
                    return false;
                }
            }
        }

        // Reached when the configuration requires all required fields, or when no field is
        // required. Each required field must then be non-empty on its own.
        if (!answersSaved)
        {
            // Saving stops at the first required field that is empty, after its toast. Fields
            // earlier in the list have already been upserted by then.
            foreach (Question q in questions)
            {
                if (q.Variable == "$FIRST_NAME")
                {
                    if (!SaveContactInfoAnswer(q, FirstName))
                        return false;
                }
                else if (q.Variable == "$LAST_NAME")
                {
                    if (!SaveContactInfoAnswer(q, LastName))
                        return false;
                }
                else if (q.Variable == "$ADDRESS")
                {
                    if (!SaveContactInfoAnswer(q, Address))
                        return false;
                }
                else if (q.Variable == "$APARTMENT")
                {
                    if (!SaveContactInfoAnswer(q, Address2))
                        return false;
                }
                else if (q.Variable == "$CITY")
                {
                    if (!SaveContactInfoAnswer(q, City))
                        return false;
                }
                else if (q.Variable == "$STATE")
                {
                    if (!SaveContactInfoAnswer(q, State))
                        return false;
                }
                else if (q.Variable == "$ZIP")
                {
                    if (!SaveContactInfoAnswer(q, Zip))
                        return false;
                }
                else if (q.Variable == "$HOME")
                {
                    if (!SaveContactInfoAnswer(q, HomePhone))
                        return false;
                }
                else if (q.Variable == "$CELL")
                {
                    if (!SaveContactInfoAnswer(q, CellPhone))
                        return false;
                }
                else if (q.Variable == "$DATE_OF_BIRTH")
                {
                    if (!SaveContactInfoAnswer(q, Date))
                        return false;
                }
            }

            // Save Email first before validating
            Question? question = GlobalPetition.Questions.Find(q => q.Title == "Email");
            // Email is saved without a required check in this path and only when it is a magic
            // question.
            if (question != null && IsEmailMagic)
            {            
                SurveyAnswers.UpsertAnswer(new QuestionAnswer(question.Id, Email));
            }
        }

        // Magic questions are saved whichever path ran above; a wrapper whose answer cannot be
        // built is skipped inside Save.
        foreach (ContactInfoQuestion contactInfoQuestion in MagicContactInfoQuestions)
            contactInfoQuestion.Save();

        // The subject takes the new values before the remote checks, so it is updated even if the
        // user then cancels.
        SetSubject(SurveyAnswers.Subject);

        var (isContactInfoValid, message) = await ValidateOtherFields();
        if (!isContactInfoValid)
        {
            // A bad date of birth is the one hard failure: the alert offers only OK and the method
            // returns false.
            if(message.Contains("Date of Birth verification failed."))
            {
                await Application.Current.MainPage.DisplayAlert("Validation Errors Found", "Date of Birth verification failed.", "OK");
                return false;
            }

            // The accept/cancel overload of DisplayAlert returns true for the accept button, so
            // "Continue Anyway" lets the submission through despite the listed problems.
            return await Application.Current.MainPage.DisplayAlert("Validation Errors Found", message, "Continue Anyway", "Cancel");
        }

        return true;
    }

    /// <summary>
    /// Collects one line per failed check and returns false with the joined text, or true with a
    /// null message when nothing failed. Remote lookups run only after the cheap local checks pass.
    /// </summary>
    private async Task<(bool IsValid, string Message)> ValidateOtherFields()
    {
        var validateEmail = GlobalPetition.GetBooleanScriptProperty(Constants.Properties.ValidateEmail);
        var validateHome = GlobalPetition.GetBooleanScriptProperty(Constants.Properties.ValidateHome);
        var validateCell = GlobalPetition.GetBooleanScriptProperty(Constants.Properties.ValidateCell);
        // Email checking is on unless the ValidateEmail property exists and is false. The phone
        // checks depend only on the value GetBooleanScriptProperty returns.
        bool emailEnabled = !GlobalPetition.ScriptPropertyExists(Constants.Properties.ValidateEmail) || validateEmail;

        var validationStatus = new StringBuilder("");
        if (emailEnabled && !string.IsNullOrWhiteSpace(Email))
        {
            if (Email != null 
                && Email.Length > 3 
                && Email.Contains("@") 
                && Email.Contains(".")
                && Email.IndexOf("@") == Email.LastIndexOf("@")
                && Email.Substring(0, Email.IndexOf("@")).Replace(".", "").Length > 0)
            {
                // A null response is treated as valid; only a response that says the address is
                // invalid adds a failure line.
                var response = await GrassrootsRestClient.ValidateEmail(Email);
                if (response != null && !response.IsEmailValid())
                {
                    validationStatus.AppendLine("Email validation failed.");
                }
                
            }
            else
            {
                validationStatus.AppendLine("Email validation failed.");
            }

        }
        // A home phone shorter than ten characters fails without a remote call. A longer one is
        // looked up, and a cell number here gets its own message.
        if (validateHome && !string.IsNullOrWhiteSpace(HomePhone))
        {
            if (HomePhone.Length >= 10)
            {
                var response = await GrassrootsRestClient.ValidatePhone(HomePhone);
                // The cellphone result is tested first, so a number reported as a cell never also
                // gets the generic verification message.
                if (response != null && response.IsCellphone())
                {
                    validationStatus.AppendLine("Cell phone entered in home phone field.");
                }
                else if (response != null && !response.IsLandline())
                {
                    validationStatus.AppendLine("Home Phone verification failed.");
                }
            }
            else
            {
                validationStatus.AppendLine("Home Phone verification failed.");
            }
        }
        // Mirrors the home phone check with the roles swapped: a number reported as a landline
        // gets its own message, and anything else that is not a cell fails.
        if (validateCell && !string.IsNullOrWhiteSpace(CellPhone))
        {
            if (CellPhone.Length >= 10)
            {
                var response = await GrassrootsRestClient.ValidatePhone(CellPhone);
                if (response != null && response.IsLandline())
                {
                    validationStatus.AppendLine("Landline entered in a cell phone field.");
                }
                else if (response != null && !response.IsCellphone())
                {
                    validationStatus.AppendLine("Cell Phone verification failed.");
                }
            }
            else
            {
                validationStatus.AppendLine("Cell Phone verification failed.");
            }
        }

        // An empty or whitespace date skips the check, so the date stays optional here.
        if (!string.IsNullOrWhiteSpace(Date))
        { 
            // The whole text must be MM?DD?YYYY, for years 1900–2099, and a day that exists in its
            // month. Any of "-", space, "/" or "." may separate the parts.
            string dateFormatRegex = @"^(0[1-9]|1[012])[- /.](0[1-9]|[12][0-9]|3[01])[- /.](19|20)[0-9]{2}$";

            // The regex alone lets through impossible days such as "02/31/2000". Separators are
            // therefore normalised to "/" and the text is parsed exactly as MM/dd/yyyy. For
            // example "02-30-1999" becomes "02/30/1999", which fails to parse and adds the failure
            // line.
            if (!Regex.IsMatch(Date, dateFormatRegex) || !DateTime.TryParseExact(Regex.Replace(Date, "[- .]", "/"), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _))
            {
                validationStatus.AppendLine("Date of Birth verification failed.");
            } 
        }

        // Messages are separated by newlines; ValidateContactInfo searches this text for the
        // date-of-birth line to decide whether the failure can be overridden.
        if (validationStatus.Length > 0)
        {
            Logger.CaptureMessage("ValidationErrors : " + validationStatus.ToString(), LogLevel.Information);
            return (false, validationStatus.ToString());
        }

        return (true, null);
    }

    // Contact info saving
    public bool SaveContactInfoAnswer(Question question, string answer)
    {
        // Only a zero-length value counts as missing here, so whitespace passes. This differs from
        // ValidatableField.HasValue, which treats whitespace as empty.
        if (question.Required && answer.Length == 0)
        {
            Logger.CaptureMessage($"{question.Title} field is required.", LogLevel.Information);
            ShowToast($"{question.Title} field is required.");
            return false;
        }
        else
        {
            Logger.CaptureMessage("Saving answer " + answer + " for Question " + question.Title, LogLevel.Information);
            SurveyAnswers.UpsertAnswer(new QuestionAnswer(question.Id, answer));
        }
        return true;
    }

    // Contact info loading
    public void SetContactInfoFromSubject(Subject subject)
    {
        // Besides blanks, the literal text "null" is treated as absent so it never lands in a
        // field.
        bool IsPresent(string value)
        {
            return !string.IsNullOrWhiteSpace(value) && value != "null";
        }

        // Only present values overwrite a field; absent ones leave whatever the field held. Magic
        // questions are not loaded on this path.
        if (IsPresent(subject.FirstName))
        {
            FirstName = subject.FirstName;
        }

        if (IsPresent(subject.LastName))
        {
            LastName = subject.LastName;
        }

        if (IsPresent(subject.Address))
        {
            Address = subject.Address;
        }

        if (IsPresent(subject.Apartment))
        {
            Address2 = subject.Apartment;
        }

        if (IsPresent(subject.City))
        {
            City = subject.City;
        }

        if (IsPresent(subject.State))
        {
            State = subject.State;
        }

        if (IsPresent(subject.Zip))
        {
            Zip = subject.Zip;
        }

        if (IsPresent(subject.Phone))
        {
            HomePhone = subject.Phone;
        }

        if (IsPresent(subject.Cell))
        {
            CellPhone = subject.Cell;
        }

        // Email is copied only when it is a magic question, matching how it is saved.
        if (IsPresent(subject.Email) && IsEmailMagic)
        {
            Email = subject.Email;
        }

        if (IsPresent(subject.Date))
        {
            Date = subject.Date;
        }
    }

    public void SetContactInfoFromSurveyAnswers()
    {
        // Each stored answer that is not null is copied into the field matching its question's
        // variable.
        foreach (Question q in GlobalPetition.GetContactInfoQuestiona())
        {
            var answer = SurveyAnswers.GetAnswerForQuestion(q);

            if (answer != null)
            {

                Logger.CaptureMessage("Answer exists in SurveyAnswers for question " + q.Text + "Prefilling answer " + answer, LogLevel.Information);

                if (q.Variable == "$FIRST_NAME")
                {
                    FirstName = answer;
                }
                if (q.Variable == "$LAST_NAME")
                {
                    LastName = answer;
                }
                if (q.Variable == "$ADDRESS")
                {
                    Address = answer;
                }
                if (q.Variable == "$APARTMENT")
                {
                    Address2 = answer;
                }
                if (q.Variable == "$CITY")
                {
                    City = answer;
                }
                if (q.Variable == "$STATE")
                {
                    State = answer;
                }
                if (q.Variable == "$ZIP")
                {
                    Zip = answer;
                }
                if (q.Variable == "$HOME")
                {
                    HomePhone = answer;
                }
                if (q.Variable == "$CELL")
                {
                    CellPhone = answer;
                }
                if (q.Variable == "$DATE_OF_BIRTH")
                {
                    Date = answer;
                }
            }

            // This email lookup sits inside the loop, so it repeats once per contact question and
            // does not run at all when there are none.
            Question? qEmail = GlobalPetition.Questions.Find(q => q.Title == "Email");
 
            if (qEmail != null && IsEmailMagic)
            {
                var emailAnswer = SurveyAnswers.GetAnswerForQuestion(qEmail);
                if (SurveyAnswers.GetAnswerForQuestion(qEmail) != null)
                {
                    Email = emailAnswer;
                }
            }
        }

        // Magic question wrappers load their own answers from the same store after the built-in
        // fields.
        foreach (ContactInfoQuestion magicContactInfoQuestion in MagicContactInfoQuestions)
            magicContactInfoQuestion.Load();
    }

    public void PrefillAnswersIfAny(Subject subject)
    {
        // If the active subject already has data, prefill; otherwise, use Survey Answers
        if (subject.Hid > 0)
        {
            // A subject with a positive Hid already has stored data, so its values are used and
            // earlier answers are ignored.
            SetContactInfoFromSubject(subject);
        }
        else
        {
            SetContactInfoFromSurveyAnswers();           
        }
    }

    /// <summary>
    /// Copies the form back into the subject. Empty fields are skipped so they cannot erase data
    /// the subject already holds.
    /// </summary>
    public void SetSubject(Subject subject)
    {
        // Don't allow blank values in subject
        if (FirstName.Length > 0)
        {
            subject.FirstName = FirstName;
        }

        if (LastName.Length > 0)
        {
            subject.LastName = LastName;
        }

        if (Address.Length > 0)
        {
            subject.Address = Address;
        }

        if (Address2.Length > 0)
        {
            subject.Apartment = Address2;
        }

        if (City.Length > 0)
        {
            subject.City = City;
        }

        if (State.Length > 0)
        {
            subject.State = State;
        }

        if (Zip.Length > 0)
        {
            subject.Zip = Zip;
        }

        if (HomePhone.Length > 0)
        {
            subject.Phone = HomePhone;
        }

        if (CellPhone.Length > 0)
        {
            subject.Cell = CellPhone;
        }

        if (IsEmailMagic && Email.Length > 0)
        {
            subject.Email = Email;
        }

        // Unlike the other fields, the date is copied whenever it is not null, so an empty date
        // does clear the subject's date.
        if (Date != null)
        {
            subject.Date = Date;
        }
    }

    /// <summary>
    /// Offers GPS and search lookup as autofill sources. A null choice does nothing.
    /// </summary>
    protected override async Task OnAutoFillClicked()
    {
        Logger.CaptureMessage("Autofill button clicked on ContactInfo", LogLevel.Information);

        // Only the GPS and search options are offered in this action sheet.
        string autofillOption = await displayActionSheet("Autofill Contact Info", "Cancel", null, Constants.AUTOFILL_GPS, Constants.AUTOFILL_SEARCH_LOOKUP);

        Logger.CaptureMessage("User selected autofill option : " + autofillOption, LogLevel.Information);

        if (autofillOption != null)
        {
            if (autofillOption.Equals(Constants.AUTOFILL_GPS))
            {
                Logger.CaptureMessage("Autofill using location", LogLevel.Information);
                try
                {
                    // A null placemark means no location was found and only shows a toast;
                    // exceptions from the lookup are shown to the user in an alert instead of
                    // being thrown.
                    Placemark? address = await DeviceHelper.GetUserLocation();
                    if (address != null)
                    {
                        Logger.CaptureMessage("GPS location acquired successfully. Autofilling address info.", LogLevel.Information);
                        AutoFillAddress(address);
                    }
                    else
                    {
                        ShowToast("GPS Autofill not available");
                    }
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("", ex.Message, "OK");

                }


            }
            else if (autofillOption.Equals(Constants.AUTOFILL_SCAN_LICENSE))
            {
            }
            else if (autofillOption.Equals(Constants.AUTOFILL_SEARCH_LOOKUP))
            {
                // The popup searches the petition's subjects. Picking one closes it and then fills
                // the form from that subject.
                var popup = new ContactInfoAutofillSearchPopup(GlobalPetition, "Contact Info");
                popup.ItemSelected += async (subject) =>
                {
                    popup.ClosePage();
                    await AutoFillFromSubject(subject);
                };
                popup.Show();
            }
        }

    }

    /// <summary>
    /// Name and address fields are overwritten even when the subject's value is empty; a missing
    /// (null) value clears the field. Apartment, phones, email and date are left untouched. Among
    /// the magic questions, only single-line ones are filled.
    /// </summary>
    public override async Task AutoFillFromSubject(Subject subject)
    {
        // The fallback to empty keeps these properties non-null, which SetSubject and
        // ValidateContactInfo rely on when they read Length.
        FirstName = subject.FirstName ?? string.Empty;
        LastName = subject.LastName ?? string.Empty;
        Address = subject.Address ?? string.Empty;
        City = subject.City ?? string.Empty;
        State = subject.State ?? string.Empty;
        Zip = subject.Zip ?? string.Empty;

        // The loop reads the backing field directly; it is the same list the
        // MagicContactInfoQuestions property returns.
        foreach (ContactInfoQuestion magicContactInfoQuestion in magicContactInfoQuestions)
            if (magicContactInfoQuestion.IsSingleLine)
                magicContactInfoQuestion.AnswerStringValue = subject.TryGetAutoFillValueFor(magicContactInfoQuestion);
    }

    /// <summary>
    /// Builds the street line from the placemark's feature name and thoroughfare, then fills zip,
    /// state and city.
    /// </summary>
    private void AutoFillAddress(Placemark address)
    {

        if (address.FeatureName == null && address.Thoroughfare == null)
        {
            Address = string.Empty;
        }
        else if (address.FeatureName == null)
        {
            Address = address.Thoroughfare;
        }
        else if (address.Thoroughfare == null)
        {
            Address = address.FeatureName;
        }
        else
        {
            // The two parts are joined unless the feature name already contains the thoroughfare.
            // For example "123 Main St" with "Main St" stays "123 Main St", while "123" with "Main
            // St" becomes "123 Main St".
            if (address.FeatureName.Contains(address.Thoroughfare))
            {
                Address = address.FeatureName;
            }
            else
            {
                Address = address.FeatureName + " " + address.Thoroughfare;
            }
        }

        // These values replace any the user typed, even when the placemark gives null, which
        // clears the field.
        Zip = address.PostalCode ?? string.Empty;
        // The region name is converted to a state abbreviation, and a missing region clears the
        // field.
        State = address.AdminArea?.ToStateAbbreviation() ?? string.Empty;
        City = address.Locality ?? string.Empty;
    }

    /// <summary>
    /// Email is treated separately only when its question is magic. In that case the cell phone's
    /// return key moves on to the email field.
    /// </summary>
    private void SetupEmailQuestion()
    {
        Question? question = GlobalPetition.Questions.Find(q => q.Title.Equals("Email"));
        if (question != null && question.Magic)
        {
            IsEmailMagic = true;
            CellPhoneReturnType = ReturnType.Next;
        }
    }

    /// <summary>
    /// Built once in SetupContactInfoQuestions; the same wrappers are loaded, autofilled and saved
    /// for the life of the view model.
    /// </summary>
    public List<ContactInfoQuestion> MagicContactInfoQuestions
    {
        get => magicContactInfoQuestions;
        set => SetProperty(ref magicContactInfoQuestions, value);
    }

    /// <summary>
    /// Set to Next only when both phone fields are visible.
    /// </summary>
    public ReturnType HomePhoneReturnType
    {
        get => homePhoneReturnType;
        set => SetProperty(ref homePhoneReturnType, value);
    }
    public ReturnType CellPhoneReturnType
    {
        get => cellPhoneReturnType;
        set => SetProperty(ref cellPhoneReturnType, value);
    }

    public string FirstName
    {
        get => firstName;
        set => SetProperty(ref firstName, value);
    }

    public string LastName
    {
        get => lastName;
        set => SetProperty(ref lastName, value);
    }

    public string Address
    {
        get => address;
        set => SetProperty(ref address, value);
    }

    public string Date
    {
        get => date;
        set => SetProperty(ref date, value);
    }

    public string Address2
    {
        get => address2;
        set => SetProperty(ref address2, value);
    }

    public string City
    {
        get => city;
        set => SetProperty(ref city, value);
    }

    public string State
    {
        get => state;
        set => SetProperty(ref state, value);
    }

    public string Zip
    {
        get => zip;
        set => SetProperty(ref zip, value);
    }

    public string HomePhone
    {
        get => homePhone;
        set => SetProperty(ref homePhone, value);
    }

    public string CellPhone
    {
        get => cellPhone;
        set => SetProperty(ref cellPhone, value);
    }

    public string Email
    {
        get => email;
        set => SetProperty(ref email, value);
    }

    /// <summary>
    /// Controls whether email is loaded, saved and copied to the subject; set once by
    /// SetupEmailQuestion.
    /// </summary>
    public bool IsEmailMagic
    {
        get => isEmailMagic;
        set => SetProperty(ref isEmailMagic, value);
    }

    // Field Hints

    public string FirstNameHint
    {
        get => firstNameHint;
        set => SetProperty(ref firstNameHint, value);
    }

    public string LastNameHint
    {
        get => lastNameHint;
        set => SetProperty(ref lastNameHint, value);
    }

    public string AddressHint
    {
        get => addressHint;
        set => SetProperty(ref addressHint, value);
    }

    public string DateHint
    {
        get => dateHint;
        set => SetProperty(ref dateHint, value);
    }

    public string Address2Hint
    {
        get => address2Hint;
        set => SetProperty(ref address2Hint, value);
    }

    public string CityHint
    {
        get => cityHint;
        set => SetProperty(ref cityHint, value);
    }

    public string StateHint
    {
        get => stateHint;
        set => SetProperty(ref stateHint, value);
    }

    public string ZipHint
    {
        get => zipHint;
        set => SetProperty(ref zipHint, value);
    }

    public string HomePhoneHint
    {
        get => homePhoneHint;
        set => SetProperty(ref homePhoneHint, value);
    }

    public string CellPhoneHint
    {
        get => cellPhoneHint;
        set => SetProperty(ref cellPhoneHint, value);
    }

    public string EmailHint
    {
        get => emailHint;
        set => SetProperty(ref emailHint, value);
    }
    //Field Visibility

    public string FirstNameVisible
    {
        get => firstNameVisible;
        set => SetProperty(ref firstNameVisible, value);
    }

    public string LastNameVisible
    {
        get => lastNameVisible;
        set => SetProperty(ref lastNameVisible, value);
    }

    public string AddressVisible
    {
        get => addressVisible;
        set => SetProperty(ref addressVisible, value);
    }

    public string DateVisible
    {
        get => dateVisible;
        set => SetProperty(ref dateVisible, value);
    }

    public string Address2Visible
    {
        get => address2Visible;
        set => SetProperty(ref address2Visible, value);
    }

    public string CityVisible
    {
        get => cityVisible;
        set => SetProperty(ref cityVisible, value);
    }

    public string StateVisible
    {
        get => stateVisible;
        set => SetProperty(ref stateVisible, value);
    }

    public string ZipVisible
    {
        get => zipVisible;
        set => SetProperty(ref zipVisible, value);
    }

    public string HomePhoneVisible
    {
        get => homePhoneVisible;
        set => SetProperty(ref homePhoneVisible, value);
    }

    public string CellPhoneVisible
    {
        get => cellPhoneVisible;
        set => SetProperty(ref cellPhoneVisible, value);
    }

    /// <summary>
    /// Visibility values are the strings "true" and "false", and the setup code compares them by
    /// text.
    /// </summary>
    public string NameContainerVisible
    {
        get => nameContainerVisible;
        set => SetProperty(ref nameContainerVisible, value);
    }

    /// <summary>
    /// Recomputed for every contact question, so it ends up reflecting all five address flags.
    /// </summary>
    public string AddressContainerVisible
    {
        get => addressContainerVisible;
        set => SetProperty(ref addressContainerVisible, value);
    }

    // internal data types

    public sealed class ContactInfoQuestion : INotifyPropertyChanged
    {
        /// <summary>
        /// The wrapped question, the petition used for translation and answer lists, and the shared
        /// answer store that Save and Load use.
        /// </summary>
        private readonly Question question;
        private readonly Petition petition;
        private readonly PetitionAnswers answers;
        private bool answerBoolValue;
        private Answer? selectedAnswer;

        /// <summary>
        /// Lets a wrapper be passed wherever a Question is expected, handing over the wrapped
        /// question itself.
        /// </summary>
        public static implicit operator Question(ContactInfoQuestion contactInfoQuestion)
        {
            return contactInfoQuestion.question;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// These type checks pick which answer property the view binds to and which branch
        /// SelectedQuestionAnswer and Load take.
        /// </summary>
        public bool IsSingleLine { get => question.IsSingleLine(); }
        public bool IsMultiLine { get => question.IsMultiLine(); }
        public bool IsCheckbox { get => question.IsCheckbox(); }
        public bool IsYesNo { get => question.IsYesNo(); }
        /// <summary>
        /// The display text comes from the petition's translation lookup rather than straight from
        /// the question.
        /// </summary>
        public string Text { get => petition.GetTranslatedTextForQuestion(question); }
        public bool IsDate { get => question.IsDate(); }

        /// <summary>
        /// Builds a new answer on each read from the current UI state, or returns null when the
        /// question is an unanswered Yes/No or of an unsupported type.
        /// </summary>
        public QuestionAnswer? SelectedQuestionAnswer
        {
            get
            {
                var questionAnswer = new QuestionAnswer(question.Id);

                // Checkbox answers store the Id of the first possible answer when checked and the
                // second when not. The question therefore needs at least two possible answers,
                // with the first standing for YES.
                if (IsCheckbox)
                {
                    if (AnswerBoolValue)
                    {
                        questionAnswer.Answer = PossibleAnswers[0].Id.ToString();
                        questionAnswer.StringAnswer = "YES";
                    }
                    else
                    {
                        questionAnswer.Answer = PossibleAnswers[1].Id.ToString();
                        questionAnswer.StringAnswer = "NO";
                    }
                }
                else if (IsSingleLine || IsMultiLine || IsDate)
                {
                    questionAnswer.Answer = AnswerStringValue;
                }
                else if (IsYesNo)
                {
                    if (SelectedAnswer == null)
                    {
                        Logger.CaptureMessage("Tried to get a question-answer from a non-selected Yes/No question", LogLevel.Information);
                        return null;
                    }
                    if (SelectedAnswer.Value == "YES")
                    {
                        questionAnswer.Answer = "1";
                    }
                    else
                    {
                        questionAnswer.Answer = "0";
                    }
                }
                else
                {
                    Logger.CaptureMessage($"Encountered unsupported magic contact info question type '{question.Type}'", LogLevel.Information);
                    return null;
                }

                return questionAnswer;
            }
        }

        public bool AnswerBoolValue
        {
            get => answerBoolValue;
            set => SetProperty(ref answerBoolValue, value);
        }

        public string AnswerStringValue
        {
            get => answerStringValue;
            set => SetProperty(ref answerStringValue, value);
        }

        public Answer? SelectedAnswer
        {
            get => selectedAnswer;
            set => SetProperty(ref selectedAnswer, value);
        }

        /// <summary>
        /// Set once in the constructor, in Spanish or default wording depending on the survey
        /// language; the checkbox and Yes/No logic depends on its order.
        /// </summary>
        public List<Answer> PossibleAnswers { get; }

        private string answerStringValue = string.Empty;

        /// <summary>
        /// Possible answers are fixed here from the answer store's language at construction time.
        /// </summary>
        public ContactInfoQuestion(Question question, Petition petition, PetitionAnswers answers)
        {
            this.question = question;
            this.petition = petition;
            this.answers = answers;
            if (answers.Language.Equals(Constants.Language.Spanish))
            {
                PossibleAnswers = petition.GetTranslatedAnswersForQuestion(question);
            }
            else
            {
                PossibleAnswers = petition.GetAnswers(question);
            }
        }

        /// <summary>
        /// A null answer, from an unanswered Yes/No or an unsupported type, is skipped, so any
        /// answer already stored for this question stays.
        /// </summary>
        public void Save()
        {
            var qa = SelectedQuestionAnswer;

            if (qa == null)
            {
                return;
            }

            answers.UpsertAnswer(qa);
        }

        /// <summary>
        /// Reverses SelectedQuestionAnswer. A checkbox is checked only when the stored answer
        /// equals the first possible answer's Id. For Yes/No, "1" selects the YES entry and
        /// anything else the first entry not valued YES, which is null if there is none.
        /// </summary>
        public void Load()
        {
            // The stored answer is matched by question Id; with no stored answer the UI state is
            // left unchanged.
            var qa = answers.Answers.Find(x => x.Question == question.Id);

            if (qa == null)
            {
                return;
            }

            if (IsCheckbox)
            {
                AnswerBoolValue = qa.Answer == PossibleAnswers[0].Id.ToString();
            }
            else if (IsSingleLine || IsMultiLine || IsDate)
            {
                AnswerStringValue = qa.Answer;
            }
            else if (IsYesNo)
            {
                if(qa.Answer == "1")
                {
                    SelectedAnswer = PossibleAnswers.Find(x => x.Value == "YES");
                }
                else
                {
                    SelectedAnswer = PossibleAnswers.Find(x => x.Value != "YES");
                }
            }
            else
            {
                Logger.CaptureMessage($"Attempted to load unsupported magic contact info question type '{question.Type}'", LogLevel.Information);
            }
        }

        /// <summary>
        /// Unlike a check-and-set helper, this one always assigns and always raises
        /// PropertyChanged, even when the value is unchanged.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string memberName = default)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
    
    // internal data types

    sealed class ValidatableField
    {
        /// <summary>
        /// Pairs a contact question with the value typed for it so the lenient save path can check
        /// requirements and build answers in one pass.
        /// </summary>
        private readonly Question question;
        private readonly string value;

        public bool IsRequired => question.Required;
        public string Title => question.Title;
        public string Value => value;
        /// <summary>
        /// Whitespace-only text counts as having no value.
        /// </summary>
        public bool HasValue => !string.IsNullOrWhiteSpace(value);
        /// <summary>
        /// Each read builds a new answer object from the stored question Id and value.
        /// </summary>
        public QuestionAnswer Answer => new QuestionAnswer(question.Id, value);

        public ValidatableField(Question question, string value)
        {
            this.question = question;
            this.value = value;
        }
    }
}
