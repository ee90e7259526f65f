using Intuit.Applications.TourPresenter.Utilities;

namespace Intuit.Applications.TourPresenter
{
    /// <summary>
    /// Allows for configurable options to control the presenter.
    /// </summary>
    /// <remarks>Implemented here, but there may not be any options that
    /// will need to be exposed at the moment.</remarks>
    public sealed class Options
    {
        /// <summary>
        /// Asserts the data is valid for the execution of a tour.
        /// </summary>
        /// <remarks>Throws exceptions if invalid.</remarks>
        public void Assert()
        {
        }
    }
}
