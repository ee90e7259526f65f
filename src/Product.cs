namespace Intuit.Applications.TourPresenter
{
    /// <summary>
    /// The products that can present a tour.
    /// </summary>
    public enum Product
    {
        Lacerte,
        ProSeries
    }

    /// <summary>
    /// The feature of the product that a tour belongs to.
    /// </summary>
    public enum ProductFeature
    {
        TaxImport,
        Other
    }
}
