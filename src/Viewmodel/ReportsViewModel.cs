/*
 * Holds a report's title and its HTML wrapped in a web view source, both raising change
 * notifications through SetProperty, and logs the full HTML when the view model is built.
 */
using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Extensions.Logging;

namespace TalviBex.Viewmodel
{
    public class ReportsViewModel : CoreViewModel
    {
        HtmlWebViewSource _reportUrl;
        string _reportName = "Mobile Reports";

        public ReportsViewModel(string reportName, string reportHtml)
        {
            ReportName = reportName;
            // ReportUrl carries the markup itself as an inline HTML source; no address is loaded.
            ReportUrl = new HtmlWebViewSource
            {
                Html = reportHtml
            };

            Logger.CaptureMessage("Rendering HTML : " + reportHtml, LogLevel.Information);
            
        }

        public string ReportName
        {
            get => _reportName;
            set => SetProperty(ref _reportName, value);
        }
      
        public HtmlWebViewSource ReportUrl
        {
            get => _reportUrl;
            set => SetProperty(ref _reportUrl, value);
        }
    }
}
