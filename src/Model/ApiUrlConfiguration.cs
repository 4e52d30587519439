namespace TalviBex.Model
{
    /// <summary>
    /// A server the app can talk to.
    /// </summary>
    public class ApiUrlConfiguration
    {
        /// <summary>
        /// Base URL ending in /api; endpoint paths are appended to it.
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// False lets a contact page pass with one of its required fields filled.
        /// </summary>
        public bool AllRequiredContactInfoFieldsMustBeFilled { get; }

        public ApiUrlConfiguration(string url, bool allRequiredContactInfoFieldsMustBeFilled)
        {
            Url = url;
            AllRequiredContactInfoFieldsMustBeFilled = allRequiredContactInfoFieldsMustBeFilled;
        }
    }
}
