using SQLite;

namespace TalviBex.Model
{
    public enum RequestType
    {
        POST,
        PUT
    }

    public enum RequestStatus
    {
        SYNCED,
        UNSYNCED,
        FAILED
    }

    /// <summary>
    /// A server request kept in the local queue until it is synced.
    /// </summary>
    public class ApiRequest
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public RequestType requestType { get; set; }
        public RequestStatus requestStatus { get; set; }
        /// <summary>
        /// One of the activity codes in Constants (LOGIN, LOGOUT, GPS, KNOCK, ANSWERS, ...).
        /// </summary>
        public int type { get; set; }
        public string requestUrl { get; set; }
        public string requestBody { get; set; }
        public string imei { get; set; }
        public string authorization { get; set; }

        public ApiRequest()
        {
        }

        public ApiRequest(RequestType requestType, RequestStatus requestStatus, int type, string requestUrl, string requestBody, string imei, string authorization)
        {
            this.requestType = requestType;
            this.requestStatus = requestStatus;
            this.type = type;
            this.requestUrl = requestUrl;
            this.requestBody = requestBody;
            this.imei = imei;
            this.authorization = authorization;
        }
    }
}
