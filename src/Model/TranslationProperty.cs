using Newtonsoft.Json;

namespace TalviBex.Model {
    /// <summary>
    /// Data Model for the Translation Property JSON object
    /// </summary>
    public class TranslationProperty {

      [JsonProperty("Language")]
      public string Language { get; set; }
      /// <summary>
      /// The JSON key is "Formatting" even though the property holds the translated question text.
      /// </summary>
      [JsonProperty("Formatting")]
      public TranslatedQuestion translatedQuestion { get; set; }
    }
}
