// The library's short example: it does the host program's part, filling a PresenterClass from its
// arguments and showing the tour; the tour's metric record goes to the server of App.config.
// Usage: TourExample.exe PRODUCT YEAR CAN METRICSDBID TITLE TOURTYPE TRIGGER URL
using System;
using Intuit.Applications.TourPresenter;

namespace TourExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            PresenterClass presenter = new PresenterClass();
            presenter.Configuration.Product = (Product)Enum.Parse(typeof(Product), args[0], true);
            presenter.Configuration.Year = args[1];
            presenter.Configuration.CAN = args[2];
            presenter.Configuration.TourPresenterMetricsDbId = args[3];
            presenter.Configuration.TourTitle = args[4];
            presenter.Input.TourType = args[5];
            presenter.Input.Trigger = args[6];
            presenter.Input.Url = args[7];
            presenter.DisplayTour();
        }
    }
}
