/*
 * Describes one payment processor offered by a petition: its type id, a settings string kept as
 * is, its rank in PreferenceOrder, and whether it serves only as a backup.
 */
using Newtonsoft.Json;

namespace TalviBex.Model;

public class PaymentProcessor
{
    [JsonProperty("ProcessorTypeId")]
    public int ProcessorTypeId { get; set; }
    
    [JsonProperty("Settings")]
    public string Settings { get; set; }
    
    [JsonProperty("PreferenceOrder")]
    public int PreferenceOrder { get; set; }
    
    /// <summary>
    /// The JSON key is "BackupOnly" while the property is BackUpOnly; the attribute bridges the
    /// different casing.
    /// </summary>
    [JsonProperty("BackupOnly")]
    public bool BackUpOnly { get; set; }
}
