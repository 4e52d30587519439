/*
 * Turns a flat list of walklist subjects into sorted, filtered address rows for binding.
 * RefreshWith replaces the subject list, and every filter setter or Filter method rebuilds the
 * rows through AdjustFilters. AdjustFilters groups subjects by address and apartment, applies the
 * even/odd filter, sorts, then keeps rows that pass the street and knock-status filters. The
 * street set, knock set and parity flags together form the filter state shared by all these paths.
 * The nested WalklistAddress type holds one row: its subjects, its highest known knock status, and
 * the color and flags derived from that status.
 */
namespace TalviBex.Viewmodel;

using System.Collections.ObjectModel;
using System.ComponentModel;
using Model;

public class WalklistFilterViewModel : CoreViewModel
{
    /// <summary>
    /// Source list for every rebuild; it is replaced whole by RefreshWith, never edited in place.
    /// </summary>
    private ObservableCollection<Subject> allSubjects = new();
    private ObservableCollection<Subject> availableSubjects = new();
    private bool isOddStreetNumbersFilterEnabled = false;
    private bool isEvenStreetNumbersFilterEnabled = false;

    public bool IsOddStreetNumbersFilterEnabled
    {
        get
        {
            return isOddStreetNumbersFilterEnabled;
        }
        set
        {
            // The rebuild runs on every assignment, even when the value is unchanged.
            this.SetProperty(ref isOddStreetNumbersFilterEnabled, value);
            this.AdjustFilters();
        }
    }

    public bool IsEvenStreetNumbersFilterEnabled
    {
        get
        {
            return isEvenStreetNumbersFilterEnabled;
        }
        set
        {
            this.SetProperty(ref isEvenStreetNumbersFilterEnabled, value);
            this.AdjustFilters();
        }
    }

    private ObservableCollection<WalklistAddress> availableAddresses = new();

    public ObservableCollection<WalklistAddress> AvailableAddresses
    {
        get { return this.availableAddresses; }
        set { this.SetProperty(ref this.availableAddresses, value); }
    }

    public bool HasSubjects => this.allSubjects.Count > 0;

    public bool IsStreetFilterActive => this.selectedStreets.Count > 0;

    public bool IsKnockFilterActive => this.selectedKnocks.Count > 0;

    public string AppliedStreetFilters => this.IsStreetFilterActive
        ? string.Join(", ", this.selectedStreets)
        : "All";

    /// <summary>
    /// Each selected id must exist in GlobalPetition.KnockStatuses, because First throws when no
    /// status matches.
    /// </summary>
    public string AppliedKnockFilters => this.IsKnockFilterActive
        ? string.Join(", ", this.selectedKnocks.Select(x => GlobalPetition.KnockStatuses.First(y => y.LocalId == x).Name))
        : "All";

    /// <summary>
    /// An empty set means no street filter, so every street passes.
    /// </summary>
    private ISet<string> selectedStreets = new HashSet<string>();

    public IEnumerable<string> AllowedStreets => this.selectedStreets;

    private ISet<int> selectedKnocks = new HashSet<int>();

    public IEnumerable<int> AllowedKnocks => this.selectedKnocks;

    public WalklistFilterViewModel(Petition currentPetition)
    {
        // The address builder and the knock-name lookup both read the petition from
        // GlobalPetition.
        GlobalPetition = currentPetition;
    }

    public void ClearFilters()
    {
        this.selectedStreets.Clear();
        this.selectedKnocks.Clear();
        // Backing fields are set directly so the setters do not each trigger a rebuild;
        // AdjustFilters runs once and raises change notices for both flags.
        this.isEvenStreetNumbersFilterEnabled = false;
        this.isOddStreetNumbersFilterEnabled = false;
        this.AdjustFilters();
    }

    public void RefreshWith(IEnumerable<Subject> subjects)
    {
        // The incoming sequence is copied, so later changes to the caller's collection do not
        // reach the rows until the next RefreshWith.
        this.allSubjects = new ObservableCollection<Subject>(subjects);
        this.OnPropertyChanged(nameof(this.HasSubjects));
        this.AdjustFilters();
    }

    // Refreshes only the given address, by eventually deleting it from the list if filters changed
    public void RefreshAddress(WalklistAddress address)
    {
        // Only removes: an address that now passes the filters is not added back until the next
        // full rebuild.
        if (!this.IsAddressAvailable(address))
        {
            this.AvailableAddresses.Remove(address);
        }
    }

    public void FilterByStreets(IEnumerable<string> streets)
    {
        // Replaces the whole selection rather than merging, and duplicate names collapse in the
        // set.
        this.selectedStreets = new HashSet<string>(streets);
        this.AdjustFilters();
    }

    public void FilterByKnocks(IEnumerable<int> knocks)
    {
        this.selectedKnocks = new HashSet<int>(knocks);
        this.AdjustFilters();
    }

    private bool IsStreetAvailable(string address)
    {
        // Matching is by substring, so a selected "Oak" keeps both "12 Oak St" and "3 Oakwood
        // Ave".
        return !this.IsStreetFilterActive
            || this.selectedStreets.Any(x => address.Contains(x));
    }

    private bool IsKnockStatusAvailable(Subject subject)
    {
        // A status that is not an integer reads as 0, as it does for the highest knock status.
        return !this.IsKnockFilterActive
            || this.selectedKnocks.Contains(subject.SubjectStatus);
    }

    private bool IsAddressAvailable(WalklistAddress address)
    {
        // The street test runs first; the knock test then keeps the row if at least one subject at
        // the address passes, so an address with no subjects is dropped while a knock filter is
        // active.
        if (!this.IsStreetAvailable(address.Address))
        {
            return false;
        }

        if (address.Subjects.Any(x => this.IsKnockStatusAvailable(x)))
        {
            return true;
        }

        return false;
    }

    private void AdjustFilters()
    {
        // Rows are always rebuilt from all subjects, so a row removed earlier by RefreshAddress
        // can come back here.
        var addresses = this.FilterSubjectsByDistinctAddress(this.allSubjects);
        this.AvailableAddresses = new ObservableCollection<WalklistAddress>(addresses.Where(x => this.IsAddressAvailable(x)));

        this.OnPropertyChanged(nameof(this.IsStreetFilterActive));
        this.OnPropertyChanged(nameof(this.IsKnockFilterActive));
        this.OnPropertyChanged(nameof(this.AppliedStreetFilters));
        this.OnPropertyChanged(nameof(this.AppliedKnockFilters));
        // The flag notices let bound toggles resync after ClearFilters, which sets the fields
        // without going through the setters.
        this.OnPropertyChanged(nameof(this.IsEvenStreetNumbersFilterEnabled));
        this.OnPropertyChanged(nameof(this.IsOddStreetNumbersFilterEnabled));
    }

    private ObservableCollection<WalklistAddress> FilterSubjectsByDistinctAddress(IEnumerable<Subject> subjects)
    {
        var walklistAddresses = new List<WalklistAddress>();
        // Subjects with the same address text and apartment share one row; a different apartment
        // at the same address gets its own row.
        var lookupAddressToSubject = subjects.ToLookup(x => (x.Address, x.Apartment));
        foreach (var entry in lookupAddressToSubject)
        {
            var walklistAddress = new WalklistAddress(GlobalPetition, entry.Key.Address, entry.Key.Apartment, entry);

            // Filter for even/odd street numbers
            if (this.isEvenStreetNumbersFilterEnabled && walklistAddress.StreetNumber % 2 == 0)
            {
                walklistAddresses.Add(walklistAddress);
            }
            else if (this.isOddStreetNumbersFilterEnabled && walklistAddress.StreetNumber % 2 != 0)
            {
                walklistAddresses.Add(walklistAddress);
            }
            else if (!this.isEvenStreetNumbersFilterEnabled && !this.isOddStreetNumbersFilterEnabled)
            {
                walklistAddresses.Add(walklistAddress);
            }
        }

        // Orders by the text after the first space (the street), then by the leading token, then
        // by apartment. "9 Oak St" and "12 Oak St" share "Oak St"; both tokens are all digits, so
        // 9 sorts before 12 numerically rather than as text.
        walklistAddresses.Sort((x1, x2) =>
        {
            try
            {
                // With no space, IndexOf gives -1, so the rest is the whole address.
                var restAdress1 = x1.Address.Substring(x1.Address.IndexOf(' ') + 1);
                var restAdress2 = x2.Address.Substring(x2.Address.IndexOf(' ') + 1);
                var firstAdress1 = x1.Address.Split(' ')[0];
                var firstAdress2 = x2.Address.Split(' ')[0];

                var aptAddress1 = x1.Apartment;
                var aptAddress2 = x2.Apartment;

                if (restAdress1 != null && restAdress2 != null && restAdress1.Equals(restAdress2) && (firstAdress1 != null && firstAdress2 != null) && firstAdress1.Equals(firstAdress2))
                {

                    // At the same street and number, a row with no apartment sorts before its
                    // apartments.
                    if (aptAddress1 == null)
                    {
                        return -1;
                    }
                    else if (aptAddress2 == null)
                    {
                        return 1;
                    }
                    return aptAddress1.CompareTo(aptAddress2);
                }
                else if (restAdress1 != null && restAdress2 != null && restAdress1.Equals(restAdress2))
                {
                    bool simpleStreetNumber1 = firstAdress1.All(char.IsDigit);
                    bool simpleStreetNumber2 = firstAdress2.All(char.IsDigit);


                    if (simpleStreetNumber1 && simpleStreetNumber2)
                    {
                        // An empty token also passes the digit test, and int.Parse then throws,
                        // which the catch turns into -1; digit strings too long for an int throw
                        // the same way.
                        return (int.Parse(firstAdress1).CompareTo(int.Parse(firstAdress2)));
                    }
                    else
                    {
                        return (firstAdress1.CompareTo(firstAdress2));
                    }
                }
                else if (restAdress1 != null && restAdress2 != null)
                {
                    return restAdress1.CompareTo(restAdress2);
                }
                else if (restAdress1 == null && restAdress2 == null)
                {
                    return 0;
                }
                else if (restAdress1 == null)
                {
                    return -1;
                }
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
        );

        return new ObservableCollection<WalklistAddress>(walklistAddresses);
    }

    internal static IEnumerable<Subject> IntersectSubjects(ISet<Subject> first, ISet<Subject> second)
    {
        // Mutates and returns the first set itself, so callers should not pass a set they still
        // need unchanged.
        first.IntersectWith(second);
        return first;
    }

    public sealed class WalklistAddress : INotifyPropertyChanged
    {
        /// <summary>
        /// Parsed from the first word of the address; stays 0 when that word is not an integer.
        /// </summary>
        public int StreetNumber { get; }

        public string Address { get; }

        public string Apartment { get; }

        public ObservableCollection<Subject> Subjects { get; }

        /// <summary>
        /// Null when no subject's status matches one of the petition's knock statuses.
        /// </summary>
        public KnockStatus? HighestKnockStatus { get; private set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        private readonly Petition petition;

        public Microsoft.Maui.Graphics.Color ColorBar
        {
            get
            {

                static Microsoft.Maui.Graphics.Color ColorOf(string hexValue) => Microsoft.Maui.Graphics.Color.FromArgb(hexValue);

                // Precedence: no status gives red, then the status's own Color string, then a
                // known Name, then the LocalId.
                var knockStatus = this.HighestKnockStatus;
                if (knockStatus is null)
                {
                    return ColorOf("#FF0000");
                }

                if (!string.IsNullOrWhiteSpace(knockStatus.Color))
                {
                    return ColorOf(knockStatus.Color);
                }

                if (!string.IsNullOrWhiteSpace(knockStatus.Name))
                {
                    return knockStatus.Name switch
                    {
                        "Not Knocked" => ColorOf("#00FFFFFF"),
                        "Canvassed" => ColorOf("#008000"),
                        "Refused" => ColorOf("#000000"),
                        "Deceased" => ColorOf("#000000"),
                        "Moved" => ColorOf("#000000"),
                        "Not an Address" => ColorOf("#000000"),
                        "Vacant or For Sale" => ColorOf("#000000"),
                        "Inaccessible" => ColorOf("#000000"),
                        _ => ColorOf("#FF0000")

                    };
                }

                // Assume local statuses if no color and no name provided above
                return knockStatus.LocalId switch
                {
                    0 => ColorOf("#00FFFFFF"),  // Not knocked
                    14 => ColorOf("#008000"),   // Contacted
                    _ => ColorOf("#FF0000"),    // Problem
                };
            }
        }

        /// <summary>
        /// Also true when there is no highest status, since null never equals 14.
        /// </summary>
        public bool IsNotCanvassedAddress => this.HighestKnockStatus?.LocalId != 14;

        public bool IsApartment => !string.IsNullOrWhiteSpace(this.Apartment);

        public bool IsQuickSurveyEnabled => this.petition.IsQuickSurveyEnabled();

        public string QuickSurveyTitle =>
            this.petition.GetStringScriptProperty("QuickSurveyButtonTitle") ?? "Lit Drop";

        public WalklistAddress(Petition petition, string address, string apartment, IEnumerable<Subject> subjects)
        {
            this.petition = petition;
            this.Address = address;
            this.Apartment = apartment;
            this.Subjects = new ObservableCollection<Subject>(subjects);
            // Runs before the street-number parsing, so HighestKnockStatus is set even when the
            // constructor returns early below.
            this.UpdateHighestKnockStatus();

            // An empty or all-space address returns early, leaving StreetNumber 0.
            var parts = address.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return;
            }

            // Dashes and slashes are stripped, not split on, so "12-14" parses as 1214 and "4/2"
            // as 42.
            var cleanedStreetNumber = parts[0].Replace("-", string.Empty).Replace("/", string.Empty);
            if (int.TryParse(cleanedStreetNumber, out var number))
            {
                this.StreetNumber = number;
            }
        }

        public void SetSubjectStatus(int subjectId, KnockStatus status)
        {
            // An id that matches no subject at this address leaves everything unchanged and raises
            // no events.
            var subject = this.Subjects.FirstOrDefault(x => x.Id == subjectId);
            if (subject is null)
            {
                return;
            }

            // The status is stored as the LocalId text, which UpdateHighestKnockStatus parses back
            // into a number.
            subject.Status = status.LocalId.ToString();
            this.UpdateHighestKnockStatus();

            // Only this row is notified; the parent's filtered list is not rebuilt, and a caller
            // can use RefreshAddress to drop the row if it no longer passes.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HighestKnockStatus"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColorBar"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsNotCanvassedAddress"));
        }

        private void UpdateHighestKnockStatus()
        {
            // LocalId values must be unique among the petition's statuses, since ToDictionary
            // throws on a duplicate key.
            var knownStatusesById = this.petition.KnockStatuses.ToDictionary(x => x.LocalId, x => x);
            var ordered = this.Subjects
                .Select(s => new { s, statusValue = int.TryParse(s.Status, out var v) ? v : 0 })
                .Select(a => new { a, knockStatus = knownStatusesById.TryGetValue(a.statusValue, out var ks) ? ks : null })
                .Where(a => a.knockStatus is not null)
                .OrderByDescending(a => a.a.statusValue)
                .Select(a => a.knockStatus);
            // The status with the largest numeric id wins. With subject statuses "3", "14" and
            // "x", where 3 and 14 are known ids, "x" reads as 0 and 14 is chosen.
            this.HighestKnockStatus = ordered.FirstOrDefault();
        }
    }
}
