/*
 * Drives three WebView2 panes of an attribution window: a list pane, a header pane and a file pane
 * framed by a border panel. The list and header panes are changed by calling page-side script
 * functions through ExecuteScriptAsync, with data serialized to JSON by Json.NET. The file pane is
 * navigated either to a source item's URL or to the start page or no-data page given to the
 * constructor. Several methods are async void, so callers cannot await the scripts or catch their
 * errors.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;

namespace SourceFileAttribution
{
    public class SourceFileAttributionUIUtils
    {
        private readonly WebView2 listViewer;
        private readonly WebView2 headerViewer;
        private readonly WebView2 fileViewer;
        private readonly Panel fileViewerBorder;
        
        private readonly string FileViewerStartPageUrl;
        private readonly string FileViewerNoDataPageUrl;
        
        private const string BamSecUrl = "https://www.bamsec.com";
        
        /// <summary>
        /// Every method uses CoreWebView2, which WebView2 leaves null until its core is
        /// initialized, so these calls belong after that.
        /// </summary>
        public SourceFileAttributionUIUtils(WebView2 listViewer, WebView2 headerViewer, WebView2 fileViewer, Panel fileViewerBorder, string startPageUrl, string noDataPageUrl)
        {
            this.listViewer = listViewer;
            this.headerViewer = headerViewer;
            this.fileViewer = fileViewer;
            this.fileViewerBorder = fileViewerBorder;
            this.FileViewerStartPageUrl = startPageUrl;
            this.FileViewerNoDataPageUrl = noDataPageUrl;
        }
        
        public async void UpdateHeader(CachedSourceFileAttributionItem metric)
        {
            // The serialized item becomes a JavaScript object literal passed straight in as the
            // function argument.
            await this.headerViewer.CoreWebView2.ExecuteScriptAsync("updateHeader(" + JsonConvert.SerializeObject(metric) + ")");
        }
        
        public async void ShowDefaultHeader()
        {
            await this.headerViewer.CoreWebView2.ExecuteScriptAsync("showDefaultHeader()");
            await this.listViewer.CoreWebView2.ExecuteScriptAsync("removeSelection()");
        }
        
        public async void ClearHeaders()
        {
            await this.headerViewer.CoreWebView2.ExecuteScriptAsync("clearHeaders()");
        }
        
        public void ViewFile(CachedSourceFileAttributionItem metric)
        {
            // A dark grey border frames a shown file, while the start and no-data pages use the
            // light grey (243, 243, 245).
            this.fileViewerBorder.BackColor = Color.FromArgb(109, 117, 120);
            this.fileViewer.CoreWebView2.Navigate(metric.ValueURL);
            this.UpdateHeader(metric);
        }
        
        public void OpenBamSecInBrowser()
        {
            Process.Start(new ProcessStartInfo(BamSecUrl) { UseShellExecute = true });
        }
        
        public async void PopulateListViewer(List<CachedSourceFileAttributionItem> dataSources, bool showDravovoFormulasUI)
        {
            var dataSourceJson = JsonConvert.SerializeObject(dataSources);
            // bool.ToString yields "True" or "False", and the quotes added below pass it to the
            // page as a string, not a JavaScript boolean.
            var showDravovoFormulasBoolean = showDravovoFormulasUI.ToString();
            await this.listViewer.CoreWebView2.ExecuteScriptAsync("populateList(" + dataSourceJson + ", \"" + showDravovoFormulasBoolean + "\")");
        }
        
        public async void SelectCellInList(string identifier)
        {
            // Serializing the identifier escapes quotes and backslashes, so it arrives as a valid
            // JavaScript string literal.
            await this.listViewer.CoreWebView2.ExecuteScriptAsync("selectItemInList(" + JsonConvert.SerializeObject(identifier) + ")");
        }
        
        public void ShowNoDataSourceForCellMessage()
        {
            this.ShowDefaultHeader();
            this.fileViewerBorder.BackColor = Color.FromArgb(243, 243, 245);
            this.fileViewer.CoreWebView2.Navigate(this.FileViewerNoDataPageUrl);
        }
        
        public void ShowStartPage()
        {
            this.ShowDefaultHeader();
            this.fileViewerBorder.BackColor = Color.FromArgb(243, 243, 245);
            this.fileViewer.CoreWebView2.Navigate(this.FileViewerStartPageUrl);
        }
        
        public async void ShowNoDataSourceInFileMessage()
        {
            await this.listViewer.CoreWebView2.ExecuteScriptAsync("showNoDataSourceMessage()");
            this.ShowStartPage();
            // This starts after ShowStartPage, whose ShowDefaultHeader also scripts the header
            // pane.
            this.ClearHeaders();
        }
        
        public void NavigateToLearnMoreLink()
        {
            this.ShowStartPage();
        }
    }
}
