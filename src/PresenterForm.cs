/*
 * Shows a tour in a borderless-tool dialog: the main browser fills the window, and a 25-pixel help
 * bar browser sits docked at the bottom. The constructor navigates to the input URL, or to the
 * query-extended URL from GetFinalURL for tax import tours, and then sets up the help bar. Each
 * completed navigation either closes the form on the exit page or records the last path segment in
 * LastUrl and History and refreshes Version. The caller reads LastUrl, History and Version after
 * ShowDialog returns. Script in the help bar page reaches the public On* methods through
 * ObjectForScripting, which is why the class is COM visible, and each of those methods logs a
 * metric under its own trigger name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Intuit.Applications.TourPresenter
{
    /// <summary>
    /// The windows form implementation that will allow for the form to shell content external to it.
    /// </summary>
    [ComVisible(true)]
    public class PresenterForm : Form
    {
        private IContainer components;
        private WebBrowser WebBrowserCtrl;

        /// <summary>
        /// Constructs an instance of the tour presenter form.
        /// </summary>
        /// <param name="presenterClass">The configurable tour instance.</param>
        /// <remarks>
        /// Provides the basis for a shell-based window that will simply perform a navigation, hosting
        /// the content within it.
        /// </remarks>
        public PresenterForm(PresenterClass presenterClass)
        {
            //  Initialize the windows form controls.
            InitializeComponent();

            // Stored before anything else, because the URL choice and InitializeHelpBarWebBrowser
            // both read input and configuration through it.
            PresenterClass = presenterClass;

            string url = this.PresenterClass.Input.Url;

            // Only tax import tours get the product, CAN, tour type and trigger parameters
            // appended. Every other tour opens Input.Url exactly as given.
            if (this.PresenterClass.Input.ProductFeature == ProductFeature.TaxImport)
            {
                url = PresenterClass.GetFinalURL();
            }
            //  Navigate to the url.
            WebBrowserCtrl.Navigate(url);

            //  Initialize the help bar web browser controls
            InitializeHelpBarWebBrowser();

            //  Construct the history list.
            History = new List<string>();
        }

        #region Link Constants

        private const string PROSERIES_CHAT_URL = "http://my.taxpro.example/contact_us/contact_choice.aspx";
        private const string LACERTE_CHAT_URL = "http://my.taxsuite.example/contact_us/contact_choice.aspx";
        private const string LIVECOMMUNITY_URL = "http://community.example/category/tax-community";
        private const string LIVECOMMUNITY_PTI_URL = "http://community.example/category/tax-import";

        #endregion

        #region Browser Controls

        private WebBrowser HelpBarWebBrowser;
        /// <summary>
        /// Format string: {0} takes the chat link and {1} takes the community link. Each onclick
        /// calls back into this form through window.external to log a metric, and the link still
        /// opens in a new window.
        /// </summary>
        private string HelpDocument = "<html><head></head><body style=\"margin:5px;\" bgcolor=\"rgb(255,235,195)\"><font size=\"2\" face=\"verdana\">" +
            "Questions? " +
            "<a onclick=\"window.external.OnChat()\" href=\"{0}\" target=_blank>Chat with a specialist</a> or " +
            "<a onclick=\"window.external.OnLiveCommunity()\" href=\"{1}\" target=\"_blank\">ask the Live Community</a>.</font>" +
            "</html>";

        #endregion

        /// <summary>
        /// Track the last URL navigated.
        /// </summary>
        public string LastUrl { get; set; }

        /// <summary>
        /// The presenter class to use for functional output/input "requests".
        /// </summary>
        private PresenterClass PresenterClass { get; set; }

        /// <summary>
        /// Track all the content navigated.
        /// </summary>
        public List<string> History { get; private set; }

        /// <summary>
        /// The tour version extracted from the navigated URL.
        /// </summary>
        public string Version { get; private set; }

        #region Event Implementation

        private void WebBrowserCtrl_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // The match ignores case and looks anywhere in the URL. The exit page is not added to
            // LastUrl or History, and closing the form ends ShowDialog.
            if (e.Url.ToString().ToLower().Contains(("ExitPage.html").ToLower()))
            {
                Close();
            }
            else
            {
                // Keeps only the final path segment. For example, for a URL ending in
                // /tours/2.1/TI/page1.html the segments are "/", "tours/", "2.1/", "TI/" and
                // "page1.html", so LastUrl becomes "page1.html".
                LastUrl = e.Url.Segments[e.Url.Segments.Length - 1];

                //  Extract the version number from the URL if it exists.
                if (e.Url.Segments.Length > 2)
                {
                    // Needs at least three segments, because the version is read from the third
                    // segment from the end.
                    ExtractVersion(e.Url.Segments);
                }

                History.Add(LastUrl);
            }
        }

        private void PresenterForm_Load(object sender, EventArgs e)
        {
            this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }

        public void OnChat()
        {
            // PresenterClass.LogMetric sends nothing when no metrics DbId is configured. History
            // and version are passed as null, so Metrics leaves those fields out of the record.
            this.PresenterClass.LogMetric(this.PresenterClass.Configuration.Product,
                this.PresenterClass.Configuration.Year,
                this.PresenterClass.Configuration.CAN,
                this.PresenterClass.Input.TourType,
                "Chat",
                 this.LastUrl,
                this.PresenterClass.Configuration.TourPresenterMetricsDbId,
                null,
                null);
        }

        public void OnLiveCommunity()
        {
            this.PresenterClass.LogMetric(this.PresenterClass.Configuration.Product,
                this.PresenterClass.Configuration.Year,
                this.PresenterClass.Configuration.CAN,
                this.PresenterClass.Input.TourType,
                "LiveCommunity",
                this.LastUrl,
                this.PresenterClass.Configuration.TourPresenterMetricsDbId,
                null,
                null);
        }

        public void OnScheduleCallback()
        {
            this.PresenterClass.LogMetric(this.PresenterClass.Configuration.Product,
                this.PresenterClass.Configuration.Year,
                this.PresenterClass.Configuration.CAN,
                this.PresenterClass.Input.TourType,
                "ScheduleCallback",
                this.LastUrl,
                this.PresenterClass.Configuration.TourPresenterMetricsDbId,
                null,
                null);
        }

        #endregion

        #region Private Implementation

        private void ExtractVersion(string[] segments)
        {
            if (segments.Length > 2)
            {
                // Continuing the example above, segments[5 - 3] is "2.1/". Trimming the slashes
                // gives "2.1".
                Version = segments[segments.Length - 3].Trim(new char[] { '/' });
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.WebBrowserCtrl = new System.Windows.Forms.WebBrowser();
            this.HelpBarWebBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // WebBrowserCtrl
            // 
            this.WebBrowserCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WebBrowserCtrl.Location = new System.Drawing.Point(0, 0);
            this.WebBrowserCtrl.Margin = new System.Windows.Forms.Padding(0);
            this.WebBrowserCtrl.Name = "WebBrowserCtrl";
            this.WebBrowserCtrl.Size = new System.Drawing.Size(1006, 699);
            this.WebBrowserCtrl.TabIndex = 0;
            this.WebBrowserCtrl.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.WebBrowserCtrl_Navigated);
            // 
            // HelpBarWebBrowser
            // 
            this.HelpBarWebBrowser.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.HelpBarWebBrowser.Location = new System.Drawing.Point(0, 699);
            this.HelpBarWebBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.HelpBarWebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.HelpBarWebBrowser.Name = "HelpBarWebBrowser";
            this.HelpBarWebBrowser.ScrollBarsEnabled = false;
            this.HelpBarWebBrowser.Size = new System.Drawing.Size(1006, 25);
            this.HelpBarWebBrowser.TabIndex = 0;
            // 
            // PresenterForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(1006, 724);
            this.Controls.Add(this.WebBrowserCtrl);
            this.Controls.Add(this.HelpBarWebBrowser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "PresenterForm";
            this.Text = "Tax Import Tour";
            this.Load += new System.EventHandler(this.PresenterForm_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Initializes the help bar web browser.
        /// </summary>
        private void InitializeHelpBarWebBrowser()
        {
            // provide full trust access for Javascript calls to Windows binary
            HelpBarWebBrowser.ObjectForScripting = this;

            // For tax import tours the help bar is hidden rather than filled.
            if (this.PresenterClass.Input.ProductFeature == ProductFeature.TaxImport)
            {
                HelpBarWebBrowser.Visible = false;
                // Because of precedence this subtracts 25 - 4, so the form shrinks by 21 pixels.
                this.Height -= HelpBarWebBrowser.Height - 4;
            }
            else
            {
                switch (this.PresenterClass.Configuration.Product)
                {
                    case Product.Lacerte:
                        HelpBarWebBrowser.DocumentText = string.Format(HelpDocument, LACERTE_CHAT_URL, LIVECOMMUNITY_URL);
                        break;
                    case Product.ProSeries:
                        HelpBarWebBrowser.DocumentText = string.Format(HelpDocument, PROSERIES_CHAT_URL, LIVECOMMUNITY_URL);
                        break;
                    default:
                        // Any other product throws from the constructor, so DisplayTour passes
                        // this exception on before the dialog is ever shown.
                        throw new System.InvalidOperationException("Invalid Product type: " + this.PresenterClass.Configuration.Product.ToString());
                }
            }
        }

        #endregion
    }
}
