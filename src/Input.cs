using Intuit.Applications.TourPresenter.Utilities;
using System;

namespace Intuit.Applications.TourPresenter
{
    /// <summary>
    /// Input data that determines which tour to display and the progressive state
    /// of the tour.
    /// </summary>
    public sealed class Input
    {
        /// <summary>
        /// The tour type to display.
        /// </summary>
        /// <remarks>
        /// This is not an enumeration as the possible tour types may
        /// be unbounded.   Example: 'TI', 'Pagetour', etc.
        /// </remarks>
        public string TourType { get; set; }

        /// <summary>
        /// Trigger indicating where the presentation was kicked off from.
        /// </summary>
        /// <remarks>
        /// This is not an enumeration as the possible tour types may
        /// be unbounded.   Example: 'MAF', 'FET', etc.
        /// </remarks>
        public string Trigger { get; set; }

        /// <summary>
        /// URL to display.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Window handle of the calling process (if provided).
        /// </summary>
        public IntPtr HWnd { get; set; }

        /// <summary>
        /// Asserts the data is valid for the execution of a tour.
        /// </summary>
        /// <remarks>Throws exceptions if invalid.</remarks>
        public void Assert()
        {
            // TourType must be non-empty because ProductFeature calls ToUpper on it and would
            // throw on null.
            AssertHelper.StringNotNullOrEmpty(() => TourType);
            // Trigger only has to be non-null; an empty trigger is allowed and is appended to the
            // URL as "TRIGGER=".
            AssertHelper.ObjectNotNull(() => Trigger);
            AssertHelper.StringNotNullOrEmpty(() => Url);
            // HWnd is an IntPtr value type, so this check always passes; IntPtr.Zero still gets
            // through and is handled later by the handle test in DisplayTour.
            AssertHelper.ObjectNotNull(() => HWnd);
        }

        /// <summary>
        /// Determines which <see cref="ProductFeature"/> to utilize
        /// depending on which file is being imported at the time.
        /// </summary>
        public ProductFeature ProductFeature
        {
            get
            {
                // The match ignores case, so "ti", "Fido" and "TI" all map to TaxImport; any
                // unlisted tour type falls to Other.
                switch (TourType.ToUpper())
                {
                    case "TI":
                    case "FIDO":
                    case "DUAL":
                    case "TIMARKETING":
                        {
                            return ProductFeature.TaxImport;
                        }
                    default:
                        {
                            return ProductFeature.Other;
                        }
                }
            }
        }
    }
}
