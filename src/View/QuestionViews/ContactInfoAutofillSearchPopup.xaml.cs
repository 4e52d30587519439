/*
 * Lets the user look up subjects by name and address through the remote API, then reports
 * whichever one they pick. The popup is its own binding context, so the entry fields, title, busy
 * flag and result list all bind to its properties. The search command unfocuses the entries and
 * calls SearchFor. SearchFor blocks overlapping runs, requires a last name, fetches the matches,
 * copies an optional petition-defined extra column into each subject, sorts them and publishes
 * them as AvailableSubjects. Picking a row sets SelectedSubject, which raises ItemSelected.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using TalviBex.CustomControls;
using TalviBex.Data.Remote;
using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Popup;


namespace TalviBex.View.QuestionViews;

public partial class ContactInfoAutofillSearchPopup : SfPopup
{
    /// <summary>
    /// Raised on every assignment to SelectedSubject, including null when the list selection is
    /// cleared.
    /// </summary>
    public event Action<Subject>? ItemSelected;
    
    private readonly IGrassrootsApi apiClient;
    private readonly Petition petition;

    private Subject? selectedSubject = null;
    
    public Subject? SelectedSubject
    {
        get => selectedSubject;
        set
        {
            selectedSubject = value;
            ItemSelected?.Invoke(selectedSubject);
        }
    }

    private bool canSearch;

    public bool CanSearch
    {
        get => canSearch;
        set
        {
            canSearch = value;
            OnPropertyChanged(nameof(CanSearch));
        }
    }

    private bool isSearching;

    public bool IsSearching
    {
        get => isSearching;
        set
        {
            isSearching = value;
            OnPropertyChanged(nameof(IsSearching));
            // Re-enables searching once a search ends, whatever the last name field then holds;
            // LastName_TextChanged recalculates it on the next edit.
            CanSearch = !value;
        }
    }

    private ObservableCollection<Subject>? availableSubjects;

    public ObservableCollection<Subject>? AvailableSubjects
    {
        get => availableSubjects;
        set
        {
            availableSubjects = value;
            OnPropertyChanged(nameof(AvailableSubjects));
        }
    }

    private string popupTitle;
    public string PopupTitle
    {
        get => popupTitle;
        set
        {
            popupTitle = value;
            OnPropertyChanged(nameof(PopupTitle));
        }
    }
    private string firstName;
    private string lastName;
    private string city;
    private string zip;
    private string address;

    public string FirstName
    {
        get => firstName;
        set { firstName = value; OnPropertyChanged(nameof(FirstName)); }
    }

    public string LastName
    {
        get => lastName;
        set { lastName = value; OnPropertyChanged(nameof(LastName)); }
    }

    public string City
    {
        get => city;
        set { city = value; OnPropertyChanged(nameof(City)); }
    }
    public string Address
    {
        get => address;
        set { address = value; OnPropertyChanged(nameof(Address)); }
    }

    public string Zip
    {
        get => zip;
        set { zip = value; OnPropertyChanged(nameof(Zip)); }
    }

    public ICommand CancelCommand { get; }
    public ICommand SearchCommand { get; }
    public ICommand SelectedSubjectChanged { get; }
    public ICommand CloseSoftKeyboard { get; }

    public ContactInfoAutofillSearchPopup(Petition petition, string requestingPageTitle)
    {
        this.petition = petition;
        // GetRequiredService throws if IGrassrootsApi is not registered, so the service must be
        // set up before the popup is created.
        apiClient = ServiceProvider.Current.GetRequiredService<IGrassrootsApi>();
        
        CancelCommand = new Command(() => ClosePage());
        SearchCommand = new Command<object>(container =>
        {
            // The command parameter must be a FlexLayout, or the cast throws; every TextEntry
            // directly inside it loses focus before the bound field values are read.
            foreach (var entry in ((FlexLayout)container).OfType<TextEntry>())
            {
                entry.Unfocus();
            }
            SearchFor(FirstName, LastName, City, Zip, Address);
        });
        CloseSoftKeyboard = new Command(() => CloseSoftKeyboardIfOpen());

        // if we're doing a subject search from the menu show the "Subject Search" title instead of the reference to the field they specified the Subject script on
        if (requestingPageTitle == "Subject Search")
        {
            PopupTitle = requestingPageTitle;
        }
        else
        {
            PopupTitle = $"Autofill for question: {requestingPageTitle}";
        }
        // The title is chosen first, and the binding context is assigned after
        // InitializeComponent, so the bindings pick up the current property values when it is set.
        InitializeComponent();
        BindingContext = this;
    }

    public void ClosePage()
    {
        IsOpen = false;
    }

    private void CloseSoftKeyboardIfOpen()
    {
    }

    private async void SearchFor(string firstName, string lastName, string city, string zip, string address)
    {
        // A second tap while a request is still running returns without starting another request.
        if(IsSearching)
        {
            return;
        }
        // Only null or empty is rejected here; the alert is awaited so the popup stays unchanged
        // until it is dismissed.
        if (string.IsNullOrEmpty(lastName))
        {
            await Application.Current!.MainPage!.DisplayAlert(string.Empty,"Last Name is required", "OK");
            return;
        }
        
        try
        {
            IsSearching = true;
            // a delay to allow the loading indicator to display before starting the request
            await Task.Delay(100);
            var foundContacts = await apiClient.SearchForSubjects(firstName, lastName, city, zip, address);
            Logger.CaptureMessage($"Found subjects: {foundContacts?.Count}", LogLevel.Information);

            if (foundContacts is null || foundContacts.Count == 0)
            {
                // An empty collection replaces any earlier results, so the list shows no rows
                // rather than stale matches.
                AvailableSubjects = [];
                return;
            }

            // if an extra lookup column is specified, the reviewers or staff are looking for an extra piece of information from the client to identify the subject (an alternative externalid) so populate it here
            var extraColumn = petition.GetStringScriptProperty("SubjectLookupExtraColumn");
            if (!string.IsNullOrWhiteSpace(extraColumn))
            {
                foreach (var subject in foundContacts)
                {
                    // Subjects without Other data keep whatever ExtraLookupColumn they already
                    // had.
                    if (subject.Other is null || subject.Other.Count == 0)
                    {
                        continue;
                    }

                    // When the key is missing, TryGetValue leaves value as null, so
                    // ExtraLookupColumn is set to null for that subject.
                    subject.Other.TryGetValue(extraColumn, out var value);
                    subject.ExtraLookupColumn = value;
                }
            }

            // Sorts by last name, then first name: Smith Anna, Jones Zoe, Smith Adam becomes Jones
            // Zoe, Smith Adam, Smith Anna.
            foundContacts = foundContacts.OrderBy(x => x.LastName).ThenBy(x => x.FirstName).ToList();
            AvailableSubjects = [..foundContacts];
        }
        finally
        {
            // Runs even when the API call throws, so the busy flag and CanSearch are always reset.
            IsSearching = false;
        }
    }

    private void LastName_TextChanged(object sender, Microsoft.Maui.Controls.TextChangedEventArgs e)
    {
        // Enables searching only when the last name contains non-whitespace text.
        CanSearch = !string.IsNullOrWhiteSpace(e.NewTextValue);
    }

    private void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Takes the first selected item; an empty selection gives null, which is still passed to
        // ItemSelected.
        SelectedSubject = e.CurrentSelection.FirstOrDefault() as Subject;
    }
}
