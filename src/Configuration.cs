using Intuit.Applications.TourPresenter.Utilities;

namespace Intuit.Applications.TourPresenter
{
    /// <summary>
    /// Configuration data that is entered when constructing the presenter instance.
    /// </summary>
    public sealed class Configuration
    {
        /// <summary>
        /// One of the product enumeration values.
        /// </summary>
        public Product Product { get; set; }

        /// <summary>
        /// The tax year.
        /// </summary>
        public string Year { get; set; }

        /// <summary>
        /// One of the product CAN values.
        /// </summary>
        public string CAN { get; set; }

        /// <summary>
        /// The TourPresenterMetric.DbId value.
        /// </summary>
        /// <remarks>This is a required value for metric logging to occur.</remarks>
        public string TourPresenterMetricsDbId { get; set; }

        /// <summary>
        /// The title to apply to the tour presenter form.
        /// </summary>
        public string TourTitle { get; set; }

        /// <summary>
        /// Asserts the data is valid for the execution of a tour.
        /// </summary>
        /// <remarks>Throws exceptions if invalid.</remarks>
        public void Assert()
        {
            // Only CAN and Year are checked here; Product is an enum and always holds a value, and
            // TourTitle and the metrics DbId are optional, so an empty DbId simply turns metric
            // logging off instead of failing the tour.
            AssertHelper.StringNotNullOrEmpty(() => CAN);
            AssertHelper.StringNotNullOrEmpty(() => Year);
        }
    }
}
