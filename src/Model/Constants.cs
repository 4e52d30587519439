/*
 * Static app configuration: a server list and the chosen server, endpoint paths that URLS joins to
 * that server's base URL on every read, theme colors, numeric activity and processor codes, and
 * string keys for settings, language and recurrence. Every member is static, so a change is seen
 * app-wide at once. Nothing in URLS may be read until CurrentUrlConfiguration has been assigned.
 */
using System;
using System.Collections.Generic;

namespace TalviBex.Model
{
	public static class Constants
	{
		#region gets and sets

		public static string AppName = "TalviBex";
		/// <summary>
		/// Separate from BaseServerUrls and CurrentUrlConfiguration; none of the URLS properties
		/// below read this field.
		/// </summary>
		public static string BaseURL = "https://staging.fieldapp.example/api";

		/// <summary>
		/// Candidate servers, each built from a base URL and a flag; the list is mutable, so
		/// entries can be added or removed at runtime.
		/// </summary>
		public static List<ApiUrlConfiguration> BaseServerUrls = new List<ApiUrlConfiguration>()
		{
			new ApiUrlConfiguration("https://canvass.fieldapp.example/api", true),
			new ApiUrlConfiguration("https://client2.fieldapp.example/api", true),
		};

		/// <summary>
		/// Starts null, and every URLS property dereferences it, so reading one before this is set
		/// throws NullReferenceException. Reassigning it redirects all later URLs at once, since
		/// nothing is cached.
		/// </summary>
		public static ApiUrlConfiguration CurrentUrlConfiguration;

        /// <summary>
        /// Paths relative to the server base; each begins with a slash because Get joins them by
        /// plain concatenation with no separator.
        /// </summary>
        public static class Endpoints
		{
			public static string authToken = "/token";
			public static string petitionGet = "/v2/petition/get";
			public static string walklistAll = "/v2/WALKLIST/GET";
			public static string knockEvent = "/v2/events/knock";
			public static string saveAnswers = "/v2/petition/answers";
			public static string logoutEvent = "/v2/events/logout";
			/// <summary>
			/// Ends in a query parameter name, so callers append the address to validateEmailURL;
			/// validatePhone and mobileReport work the same way.
			/// </summary>
			public static string validateEmail = "/v2/utils/verify-email?email=";
			public static string validatePhone = "/v2/utils/verify-phone?phone=";
			public static string trackLocation = "/v2/events/gps";
			public static string getReports = "/v2/report/list";
			public static string mobileReport = "/reports/MobileReport.aspx?name=";
			public static string getChatHistory = "/v2/twilio/getText";
			public static string sendChatMessage = "/v2/twilio/sendText";
			public static string loginEvent = "/v2/events/login";
			public static string executeSale = "/v2/petition/execute-sale";
			public static string ingenicoResponse = "/v2/petition/ingenico-response";
			public static string subjectLookup = "/v2/petition/subject-lookup";
			public static string locationList = "/v2/locations";
		}

		/// <summary>
		/// These are computed properties, not stored strings, so each read calls Get again.
		/// </summary>
		public static class URLS
		{
			internal static string Get(string path)
			{
				// Plain concatenation: a base Url ending in /api plus /token gives .../api/token,
				// and a base ending in a slash would give a double slash.
				return CurrentUrlConfiguration.Url + path;
			}

			public static string authURL => Get(Endpoints.authToken);

			public static string walklistAllURL => Get(Endpoints.walklistAll);

			public static string petitionGetURL => Get(Endpoints.petitionGet);

			public static string knockEventURL => Get(Endpoints.knockEvent);

			public static string saveAnswersURL => Get(Endpoints.saveAnswers);

			public static string logoutURL => Get(Endpoints.logoutEvent);

			public static string validateEmailURL => Get(Endpoints.validateEmail);

			public static string validatePhoneURL => Get(Endpoints.validatePhone);

			public static string trackLocationURL => Get(Endpoints.trackLocation);

			public static string getReportsURL => Get(Endpoints.getReports);

			public static string mobileReportUrl => Get(Endpoints.mobileReport);

			public static string getChatHistoryUrl => Get(Endpoints.getChatHistory);

			public static string sendChatMessageUrl => Get(Endpoints.sendChatMessage);

			public static string loginURL => Get(Endpoints.loginEvent);

			public static string executeSaleURL => Get(Endpoints.executeSale);

			public static string ingenicoResponseURL => Get(Endpoints.ingenicoResponse);

			public static string subjectLookupURL => Get(Endpoints.subjectLookup);

			public static string locationListURL => Get(Endpoints.locationList);
		}

		#endregion

		#region color

		public static class Colors
		{
			/// <summary>
			/// Built from a hex string when the class is first used; these fields are static but
			/// not readonly, so they can be reassigned at runtime.
			/// </summary>
			public static Microsoft.Maui.Graphics.Color AppThemeColor = Microsoft.Maui.Graphics.Color.FromArgb("#55ba47");
			public static Microsoft.Maui.Graphics.Color Background_Color = Microsoft.Maui.Graphics.Colors.LightGray;
			public static Microsoft.Maui.Graphics.Color MainTextColor = Microsoft.Maui.Graphics.Colors.DarkGray;
			public static Microsoft.Maui.Graphics.Color ButtonColor = Microsoft.Maui.Graphics.Colors.LightGreen;
		}
		#endregion

		#region activity codes
		/// <summary>
		/// Plain static ints rather than consts or an enum, so they can't serve as switch case
		/// labels and can be reassigned.
		/// </summary>
		public static int LOGIN = 0;
		public static int LOGOUT = 1;
		public static int GPS = 2;
		public static int KNOCK = 3;
		public static int ANSWERS = 4;
		public static int PETITION = 5;
		public static int AUTH = 6;
        #endregion activity codes

        #region autofill options
        public static string AUTOFILL_GPS = "Using GPS";
        public static string AUTOFILL_SEARCH_LOOKUP = "Using Subject Search";
        public static string AUTOFILL_SCAN_LICENSE = "Scan Driver's License";
        #endregion autofill options

        #region Properties

        /// <summary>
        /// Setting keys. The first entries are const and are copied into callers at compile time,
        /// while the later ones are static fields read at runtime.
        /// </summary>
        public static class Properties
		{
			public const string DisableCreditCard = "DisableCreditCard";
			public const string DisableECheck = "DisableEcheck";
			public const string DisablePaperCheck = "DisablePaperCheck";
			public const string DisableCash = "DisableCash";
			public const string DisableNewRecordButton = "DisableXamarinNewRecordButton";
			public const string EnableXamarinSubjectSearchHomeButton = "EnableXamarinSubjectSearchHomeButton";
			public const string DisableWalklistButton = "DisableXamarinWalklistButton";
			public const string DisableMapButton = "DisableXamarinMapButton";
			public const string DisableReportsButton = "DisableXamarinReportsButton";
			public const string DisableAutoFillContactInfoButton = "DisableAutofillContactInfo";
			public const string CustomPhotoSettings = "CustomPhotoSettings";
			public static string ValidateHome = "validateHome";
			public static string ValidateCell = "validateCell";
			public static string ValidateEmail = "validateEmail";
			//settings for Photos PDF
			public static string PDFStamp = "PDFStamp";
			public static string EnablePictureFrame = "EnablePictureFrame";
			public static string PictureFrameTextColor = "PictureFrameTextColor";
			public static string PictureFrameTextSize = "PictureFrameTextSize";
			public static string PictureFrameBackground = "PictureFrameBackground";
			public static string PictureFrameText = "PictureFrameText";

			//Settings for text messages
			public static string TextFromNumber = "TEXT_FROM_NUMBER";
			public static string TextPredefined = "TEXT_PREDEFINED";
			public static string AppColorMainTheme = "app_color_main_theme";
			public static string Translations = "Translations";
			public static string ProductsPerRow = "ProductsPerRow";
		}

		#endregion
		#region keys
		public static class API_KEYS
        {
			/// <summary>
			/// Registration key string for the Syncfusion component library, kept as a writable
			/// static field.
			/// </summary>
			public static string Syncfusion = "YOUR_SYNCFUSION_LICENSE_KEY";
		}
		#endregion
		#region language

		public static class Language
		{
			public static string English = "English";
			public static string Spanish = "Spanish";
			public static string EN = "en";
			public static string ES = "es";
		}
		#endregion language

		#region payment methods
		/// <summary>
		/// Processor IDs of the same kind as Cart.PaymentProcessorTypeId; they are not consecutive,
		/// so don't use them as indexes.
		/// </summary>
		public static class PaymentProcessors
		{
			public static int SPREEDLY = 5;
			public static int IATS = 7;
			public static int VANTIV = 2;
			public static int INGENICO = 8;
			public static int STRIPE = 9;
		}
		#endregion payment methods

		#region recurring

		public static class Recurring
		{
			public static string OneTime = "ONE-TIME";
			public static string Monthly = "MONTHLY";
			public static string Annual = "ANNUAL";
		}
		#endregion recurring

		#region Payment Method Type

        /// <summary>
        /// Unlike the other numeric codes here these are consts, so they work as switch case
        /// labels; they have the same int type as Cart.PaymentMethodType.
        /// </summary>
        public static class PaymentMethodType
        {
            public const int CC = 1;
            public const int ACH = 2;
        }

        #endregion Payment Method Type

        #region Subject Other Fields
        public static class SubjectOtherFields
        {
            public const string ExtraLookupColumn = "SubjectLookupExtraColumn";
        }

        #endregion
    }
}
