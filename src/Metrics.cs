using System;
using System.Collections;
using System.Configuration;
using System.Reflection;

namespace Intuit.Applications.TourPresenter
{
    /// <summary>
    /// Field bag for a metric record; every value is kept as a string, including the product.
    /// </summary>
    class TourPresenterMetricParams
    {
        /// <summary>
        /// Holds the product as text, not as the Product enumeration.
        /// </summary>
        public string Product;
        public string CAN;
        public string TourType;
        public string Trigger;
        public string LastPage;
        public string Year;
        public string DbId;
        /// <summary>
        /// Pages viewed during the tour, one per line, as built by the presenter.
        /// </summary>
        public string History;
        /// <summary>
        /// Tour version read from the third-from-last URL segment; it may be null.
        /// </summary>
        public string Version;
    }

    /// <summary>
    /// Log metrics back to the backend for statistical analysis.
    /// </summary>
    public class Metrics
    {
        /// <summary>
        /// Logs the metric based on the parameters passed in.
        /// </summary>
        /// <param name="product">The Product enumeration instance identifying the product.</param>
        /// <param name="year">The year of the tour being taken.</param>
        /// <param name="CAN">The product CAN value.</param>
        /// <param name="tourType">The tour type.</param>
        /// <param name="trigger">The trigger causing the tour to be kicked off.</param>
        /// <param name="lastPage">The last page name that was displayed in the tour.</param>
        /// <param name="dbId">The DbId value from the LogDb or TourPresenterMetric table.</param>
        /// <param name="history">All pages viewed during the tour; optional.</param>
        /// <param name="version">The version of the server tour that was displayed; optional.</param>
        public void LogMetric(
            Product product,
            string year,
            string CAN,
            string tourType,
            string trigger,
            string lastPage,
            string dbId,
            string history = null,
            string version = null)
        {
            TourPresenterMetricParams metricParams = new TourPresenterMetricParams();
            metricParams.Product = product.ToString();
            metricParams.CAN = CAN;
            metricParams.TourType = tourType;
            metricParams.Trigger = trigger;
            metricParams.LastPage = lastPage;
            metricParams.Year = year;
            metricParams.DbId = dbId;
            metricParams.History = history;
            metricParams.Version = version;

            // One field a member, named as the member is; the DbId names the table instead, and
            // null values are left out.
            SortedList fields = new SortedList();
            foreach (FieldInfo member in typeof(TourPresenterMetricParams).GetFields())
            {
                if (member.Name != "DbId" && member.GetValue(metricParams) != null)
                {
                    fields.Add(member.Name, member.GetValue(metricParams));
                }
            }

            QuickBaseClient client = new QuickBaseClient(
                ConfigurationManager.AppSettings["QuickBaseUsername"],
                ConfigurationManager.AppSettings["QuickBasePassword"],
                ConfigurationManager.AppSettings["QuickBaseVirtualHost"]);
            client.AddRecord(metricParams.DbId, fields);
        }
    }
}
