using System;
using System.Text;
using System.Windows.Forms;

namespace Intuit.Applications.TourPresenter
{
    /// <summary>
    /// A class demonstrating one way to instantiate and execute a tour, providing input and
    /// configuration as well as options.
    /// </summary>
    public class PresenterClass
    {
        /// <summary>
        /// Option configuration settings.
        /// </summary>
        public Options Options { get; private set; }

        /// <summary>
        /// Configurable data settings.
        /// </summary>
        public Configuration Configuration { get; private set; }

        /// <summary>
        /// Input request data.
        /// </summary>
        public Input Input { get; private set; }

        /// <summary>
        /// Construct the presenter class instance.
        /// </summary>
        /// <remarks>
        /// Provides the basis for the configuration, input, and options of the tour.
        /// </remarks>
        public PresenterClass()
        {
            // All three parts exist from construction, so callers fill in properties instead of
            // assigning new objects, and AssertSession never sees null parts.
            Options = new Options();
            Configuration = new Configuration();
            Input = new Input();
        }

        /// <summary>
        /// Gets the final URL to display with all configuration data appended to it.
        /// </summary>
        /// <returns>Returns the URL to display.</returns>
        /// <remarks>
        /// Some products require additional parameters appended to the end of the
        /// query string.
        /// </remarks>
        public string GetFinalURL()
        {
            StringBuilder url = new StringBuilder();

            url.Append(Input.Url);
            // The version parameter opens the query string, so Input.Url must not already hold a
            // '?'. Values are appended without URL encoding, so a CAN or trigger with '&' or
            // spaces would change the query.
            url.Append("?VERSION=1.6.0");

            // Parameters that should always be appended
            url.Append("&PRODUCT=");
            // The enum name is sent, e.g. "PRODUCT=Lacerte".
            url.Append(Configuration.Product.ToString());

            url.Append("&CAN=");
            url.Append(Configuration.CAN);

            url.Append("&TOURTYPE=");
            url.Append(Input.TourType);

            url.Append("&TRIGGER=");
            url.Append(Input.Trigger);

            return url.ToString();
        }

        /// <summary>
        /// Displays the tour if it is available.
        /// </summary>
        /// <remarks>
        /// If displayed, redisplays, or cannot be redisplayed, the results
        /// are passed back; it is up to the consumer of this API to decide how to
        /// handle the result codes.
        /// </remarks>
        public void DisplayTour()
        {
            try
            {
                //  Assert all session data is proper.
                AssertSession();

                //  Create the presenter form.
                PresenterForm form = new PresenterForm(this);

                // An empty title keeps the form's designer default, "Tax Import Tour".
                if ((Configuration.TourTitle != null) && (Configuration.TourTitle != string.Empty))
                {
                    form.Text = Configuration.TourTitle;
                }
                form.StartPosition = FormStartPosition.CenterParent;

                // ToInt32 overflows on a 64-bit process when the handle does not fit in 32 bits.
                // Zero or negative values skip hiding and restoring the caller.
                bool bValidWindowHandle = (Input.HWnd.ToInt32() > 0);

                //  Do something nifty with the calling window.
                if (bValidWindowHandle)
                {
                    // Fades the caller's window out over 1000 ms while the modal tour is shown; it
                    // is shown again after the dialog closes.
                    Win32Helper.AnimateWindow(Input.HWnd, 1000, (int)(AnimationFlags.AW_BLEND | AnimationFlags.AW_HIDE));
                }

                //Do it!
                form.ShowDialog(new NativeWindowWrapper(Input.HWnd));

                // Runs only after the dialog closes, so LastUrl, History and Version hold the
                // final state of the tour.
                LogMetric(
                    Configuration.Product,
                    Configuration.Year,
                    Configuration.CAN,
                    Input.TourType,
                    Input.Trigger,
                    form.LastUrl,
                    Configuration.TourPresenterMetricsDbId,
                    string.Join("\n", form.History.ToArray()),
                    form.Version);
                form.Dispose();

                //  Restore the calling window.
                if (bValidWindowHandle)
                {
                    // Not reached if ShowDialog or LogMetric throws, which leaves the calling
                    // window hidden.
                    Win32Helper.ShowWindow(Input.HWnd, (int)ShowWindowFlags.SW_SHOW);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Logs only when the configured DbId is non-empty. The check reads Configuration, not the
        /// tourPresenterMetricsDbId argument, so the two must agree.
        /// </summary>
        public void LogMetric(
            Product product,
            string year,
            string CAN,
            string tourType,
            string trigger,
            string lastUrl,
            string tourPresenterMetricsDbId,
            string history = null,
            string version = null)
        {
            //  If useful, then log the metric.
            if (!string.IsNullOrEmpty(Configuration.TourPresenterMetricsDbId))
            {
                Metrics metrics = new Metrics();

                metrics.LogMetric(
                    product,
                    year,
                    CAN,
                    tourType,
                    trigger,
                    lastUrl,
                    tourPresenterMetricsDbId,
                    history,
                    version);
            }
        }

        /// <summary>
        /// Asserts the state of the configuration, input, and options to ensure
        /// everything is proper to invoke the tour.
        /// </summary>
        private void AssertSession()
        {
            // Configuration is checked first, so a bad CAN or Year is reported before any input
            // errors.
            Configuration.Assert();
            Input.Assert();
            Options.Assert();
        }
    }
}
