/*
 * Models one named person at an address as a single record. Newtonsoft.Json fills it from its JSON
 * field names, and sqlite-net stores it as a table row with Id as the auto-increment key and Hid
 * kept unique. Status and SubjectStatus both read and write the same status code field.
 * StatusName, CellColor, SubjectPinColor, IsCanvassed and IsKnockedOnce are all derived from that
 * code. Extra key-value data lives in Other, which is kept out of the table and rebuilt from
 * OtherString. Question autofill first picks a value from these fields, then matches it against
 * the answer choices.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using TalviBex.Utils;
using Newtonsoft.Json;
using SQLite;

namespace TalviBex.Model;

[DebuggerDisplay("ID:{Id.Value} HID:{Hid} Address: {Address} Apartment: {Apartment}")]
public class Subject : INotifyPropertyChanged
{
    [JsonProperty("Address")]
    public string Address { get; set; } = "";

    [JsonProperty("Apartment")]
    public string Apartment { get; set; } = "";

    public Subject() { }

    /// <summary>
    /// Nullable, so a subject not yet inserted has no id until SQLite assigns the next key.
    /// </summary>
    [PrimaryKey]
    [AutoIncrement]
    public int? Id { get; set; }

    [JsonProperty("Hid")]
    [Unique]
    public int Hid { get; set; }

    /// <summary>
    /// Backing field for SubjectId, whose setter also seeds Hid.
    /// </summary>
    private int _subject_id;

    [JsonProperty("SubjectId")]
    public int SubjectId
    {
        get
        {
            return _subject_id;
        }
        set
        {
            // Hid is copied from SubjectId only while Hid is still 0, so a non-zero Hid is kept:
            // with Hid 7, setting SubjectId to 42 leaves Hid at 7. A Hid set after SubjectId still
            // replaces the copied value.
            _subject_id = value;
            if (Hid == 0)
            {
                Hid = _subject_id;
            }
        }
    }

    [JsonProperty("ExternalId1")]
    public string ExternalId1 { get; set; }


    [JsonProperty("ExternalId2")]
    public string ExternalId2 { get; set; }


    [JsonProperty("ExternalId3")]
    public string ExternalId3 { get; set; }


    [JsonProperty("FirstName")]
    public string FirstName { get; set; }

    [JsonProperty("LastName")]
    public string LastName { get; set; }

    [JsonProperty("Salutation")]
    public string Salutation { get; set; }

    [JsonProperty("Suffix")]
    public string Suffix { get; set; }


    [JsonProperty("City")]
    public string City { get; set; }

    [JsonProperty("State")]
    public string State { get; set; }

    [JsonProperty("Zip")]
    public string Zip { get; set; }

    [JsonProperty("Email")]
    public string Email { get; set; }

    [JsonProperty("Phone")]
    public string Phone { get; set; }

    [JsonProperty("Cell")]
    public string Cell { get; set; }

    [JsonProperty("Date")]
    public string Date { get; set; }

    /// <summary>
    /// Shared by Status and SubjectStatus, so either one changes the other's reading.
    /// </summary>
    private string status = null;

    public event PropertyChangedEventHandler PropertyChanged;


    [JsonProperty("Status")]
    public string Status
    {
        get
        {
            return status;
        }
        set
        {
            status = value;
            // StatusName and IsKnockedOnce are computed from this field, so bound views are told
            // to re-read them in the same step.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusName)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsKnockedOnce)));

        }
    }

    /// <summary>
    /// Numeric view of the same status. A null or non-numeric code such as "Checked-In" reads as 0.
    /// The setter writes the field directly, so no PropertyChanged is raised.
    /// </summary>
    [JsonProperty]
    public int SubjectStatus
    {
        get
        {
            int result = 0;
            int.TryParse(status, out result);
            return result;
        }
        set
        {
            status = value.ToString();
        }
    }

    /// <summary>
    /// Ignore keeps this dictionary out of the SQLite table; its data persists only through
    /// OtherString.
    /// </summary>
    [JsonProperty("Other")]
    [Ignore]
    public IDictionary<string, string> Other { get; set; }
    

    private string otherString;

    [JsonProperty("OtherString")]
    public string OtherString
    {
        get
        {
            return otherString;
        }
        set
        {
            // Lines are parsed only while Other is still null. If Other was already set, this
            // string is just stored. Keys and values are trimmed, a value keeps any colon after
            // the first, a line with no colon continues the value above it, and a repeated key
            // keeps its last value.
            if ((null == Other) && (null != value))
            {
                // Blank lines are dropped. For example, "a: 1\nb: x:y\n more" gives a = "1" and b
                // = "x:y\nmore".
                string[] vals = value.Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
                Other = new Dictionary<string, string>();
                string key = null;
                foreach (string nvp in vals)
                {
                    string[] keyvalue = nvp.Split(':', 2);
                    if (keyvalue.Length == 1)
                    {
                        // A line with no colon that comes before any key has nothing to join, so
                        // it is discarded.
                        if (key != null) Other[key] += "\n" + nvp.Trim();
                        continue;
                    }
                    key = keyvalue[0].Trim();
                    Other[key] = keyvalue[1].Trim();
                }
            }
            // The raw text is always kept, even when parsing was skipped.
            otherString = value;
        }
    }


    [JsonProperty("Latitude")]
    public string Latitude { get; set; }

    [JsonProperty("Longitude")]
    public string Longitude { get; set; }

    [JsonProperty("Color")]
    public string Color { get; set; }

    [JsonProperty("Location")]
    public string Location { get; set; }

    [JsonProperty("Note")]
    public string Note { get; set; }


    public string ExtraLookupColumn
    { get; set; }
    

    /// <summary>
    /// Null parts concatenate as empty, so a missing FirstName gives " Smith". The setter discards
    /// any value.
    /// </summary>
    public string FullName
    {
        get
        {
            return FirstName + " " + LastName;
        }
        set
        { }
    }

    public string CellColor
    {
        get
        {
            // Only the code "101" or the text "Checked-In" turns the cell green.
            if ((Status == "101") || (Status is "Checked-In"))
            {
                return "LightGreen";
            }
            return "White";

        }
        set
        { }
    }
    
    public string StatusName
    {
        
        get
        {
            // A status found by local id takes precedence. The switch is only the fallback, and
            // any code not listed, such as "7", no status or "Checked-In", shows "Not Knocked".
            KnockStatus knockStatus = int.TryParse(Status, out int localId) ? App.KnockstatusDatabase.GetKnockFromLocalId(localId) : null;
            
            if (knockStatus != null)
            {
                return knockStatus.Name;
            }

            switch (Status)
            {
                case "0":
                    return "Not Knocked";
                case "1":
                    return "Not Home";
                case "2":
                    return "Refused";
                case "3":
                    return "Inaccessible"; 
                case "4":
                    return "Deceased";
                case "5":
                    return "Moved";
                case "6":
                    return "Language Barrier";
                case "8":
                    return "Not an Address";
                case "10":
                    return "Vacant or For Sale";
                case "13":
                    return "Come Back Later";
                case "14":
                    return "Canvassed";
                default:
                    return "Not Knocked";
            }

        }
        set
        { }
    }

    /// <summary>
    /// Returns the first answer, in the given order, whose Value equals the autofill value ignoring
    /// case, so "ny" selects "NY". Returns null when there is no autofill value or no answer
    /// matches.
    /// </summary>
    public Answer TryGetSelectedAnswerFor(Question question, IEnumerable<Answer> answers)
    {
        string valueToAutoFill = TryGetAutoFillValueFor(question);
        if (string.IsNullOrWhiteSpace(valueToAutoFill)) return null;

        foreach (var answer in answers)
        {
            if (answer.Value.ToUpperInvariant() == valueToAutoFill.ToUpperInvariant())
            {
                return answer;
            }
        }

        return null;
    }

    public string TryGetAutoFillValueFor(Question question)
    {
        // The match is a case-insensitive substring test, so a variable "HOME_ZIP_CODE" matches
        // the key "ZIP". A null question never matches, so the result is empty.
        bool IsMatch(string variable) =>
            question?.Variable.ToUpperInvariant().Contains(variable.ToUpperInvariant()) ?? false;

        var subjectFieldToValueMap = new Dictionary<string, string>
        {
            ["FIRST_NAME"] = FirstName,
            ["LAST_NAME"] = LastName,
            ["ADDRESS"] = Address,
            ["ZIP"] = Zip,
            ["CITY"] = City,
            ["STATE"] = State,
            ["EXTERNALID1"] = ExternalId1
        };

        if (Other != null)
        {
            foreach (var otherData in Other)
            {
                // Keys from Other with the exact same name replace a built-in entry, so
                // Other["ZIP"] overrides Zip. Other keys are added as new candidates.
                subjectFieldToValueMap[otherData.Key] = otherData.Value;
            }
        }

        foreach (var keyValuePair in subjectFieldToValueMap)
        {
            if (IsMatch(keyValuePair.Key))
            {
                // A matched field whose value is null yields empty text, which
                // TryGetSelectedAnswerFor treats as no value.
                return keyValuePair.Value ?? string.Empty;
            }
        }

        return string.Empty;
    }

    public bool IsEvenNumbered()
    {
        try
        {
            if (this.Address == null) { return false; }
            // Only the first space-separated token is parsed. "145-55 Main St" becomes 14555,
            // which is odd. "12A" or an empty address makes int.Parse throw, which is logged below
            // and returns false.
            string streetNumber = this.Address.Split(' ')[0];   //first number in the address
            streetNumber = streetNumber.Replace("-", "");       //remove -, eg 145-55
            streetNumber = streetNumber.Replace("/", "");       //remove /
            if (int.Parse(streetNumber) % 2 == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception e)
        {
            Logger.CaptureException(e, "Street Number parsing failed.");
            return false;
        }
    }

    /// <summary>
    /// Returns a hue in degrees from System.Drawing. Red is 0, Blue is 240 and Green is 120. A
    /// fixed 266 marks each status that ends further visits in the list below. Any other or missing
    /// code falls back to red.
    /// </summary>
    public int SubjectPinColor
    {
        get
        {
            if (string.IsNullOrEmpty(Status))
                return (int)System.Drawing.Color.Red.GetHue();

            if (Status.Equals("0")) //Not Knocked
                return (int)System.Drawing.Color.Blue.GetHue();
            if (Status.Equals("14")) //Canvassed
                return (int)System.Drawing.Color.Green.GetHue();
            if (Status.Equals("2")) //Refused
                return 266;
            if (Status.Equals("4")) //Deceased
                return 266;
            if (Status.Equals("5")) // Moved
                return 266;
            if (Status.Equals("8")) // Not an Address
                return 266;
            if (Status.Equals("10")) //Vacant or For Sale
                return 266;
            if (Status.Equals("3"))  //Inaccessible
                return 266;
            return (int)System.Drawing.Color.Red.GetHue(); // All else
        }
    }
    public bool IsCanvassed => "14".Equals(Status);
    public bool IsNotCanvassed => !IsCanvassed;
    // No status yet reads as not knocked, as StatusName has it.
    public bool IsKnockedOnce => Status != null && !Status.Equals("0");
    /// <summary>
    /// Prefixes the stored hex color with '#', so "FF0000" becomes "#FF0000". A missing color shows
    /// as black.
    /// </summary>
    public string ColorBar
    {
        get
        {
            return "#" + (Color is null ? "000000" : Color);
        }
    }

    public List<string> GetAvailablePhoneNumbers()
    {
        // Cell is listed before Phone.
        List<string> numbers = new List<string>();
        numbers.AddIfNotNull(Cell);
        numbers.AddIfNotNull(Phone);
        return numbers;
    }
}
