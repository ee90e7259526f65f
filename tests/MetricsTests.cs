/*
 * Checks the metric rows a tour writes when its dialog closes or a help-bar link is used, by
 * driving the presenter through the PresenterTests helpers and then reading every row of the
 * "bmetrics" table back from StandIn. Each test instance builds its own StandIn in the field
 * initializer and disposes it afterwards. The shared Forms collection keeps these tests from
 * running beside the dialog tests.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using Intuit.Applications.TourPresenter;
using Xunit;

namespace TourPresenter.Tests
{
    /// <summary>
    /// Metric records that tours log into the stand-in's metrics table.
    /// </summary>
    [Collection("Forms")]
    public class MetricsTests : IDisposable
    {
        /// <summary>
        /// The stand-in serves on the port of the test's QuickBaseVirtualHost setting.
        /// </summary>
        private readonly StandIn standIn = new StandIn(new Uri(ConfigurationManager.AppSettings["QuickBaseVirtualHost"]).Port);

        public void Dispose()
        {
            standIn.Dispose();
        }

        private DataRow[] Logged()
        {
            DataTable table;
            // This is the same DoQuery overload the client tests use to read back every record of
            // a table.
            standIn.Client().DoQuery("bmetrics", 1, out table);
            // A null table becomes an empty array so that Assert.Empty passes when nothing was
            // logged.
            return table == null ? new DataRow[0] : table.Rows.Cast<DataRow>().ToArray();
        }

        [Fact]
        public void ClosedTourLogsOneRecord()
        {
            PresenterClass presenter = PresenterTests.NewPresenter("TI");
            // Setting the metrics table id is what turns logging on; the empty-id test below
            // expects no row at all.
            presenter.Configuration.TourPresenterMetricsDbId = "bmetrics";
            PresenterTests.WhileOpen(presenter, form =>
            {
                PresenterTests.Navigated(form, "http://tours.example/tour/1.2/ti/page1.html");
                PresenterTests.Navigated(form, "http://tours.example/tour/1.2/ti/page2.html");
            });
            // Single fails unless closing logged exactly one row; the expected History joins the
            // visited page names with a newline, and Version comes from the URL's path segment.
            DataRow logged = Logged().Single();
            Assert.Equal(new object[] { "Lacerte", "CAN1", "TI", "MAF", "page2.html", "2026", "page1.html\npage2.html", "1.2" },
                new[] { "Product", "CAN", "TourType", "Trigger", "LastPage", "Year", "History", "Version" }.Select(name => logged[name]));
        }

        [Fact]
        public void EmptyDbIdLogsNothing()
        {
            PresenterClass presenter = PresenterTests.NewPresenter("Pagetour");
            presenter.Configuration.TourPresenterMetricsDbId = "";
            PresenterTests.WhileOpen(presenter, form => form.OnChat());
            Assert.Empty(Logged());
        }

        [Fact]
        public void HelpBarLinksLogTheirTrigger()
        {
            PresenterClass presenter = PresenterTests.NewPresenter("Pagetour");
            presenter.Configuration.TourPresenterMetricsDbId = "bmetrics";
            PresenterTests.WhileOpen(presenter, form =>
            {
                form.OnChat();
                form.OnLiveCommunity();
                form.OnScheduleCallback();
            });
            // Each link logs its own row as it is used, and the row for the presenter's own
            // Trigger, written at close, is expected last.
            Assert.Equal(new[] { "Chat", "LiveCommunity", "ScheduleCallback", "MAF" }, Logged().Select(row => row["Trigger"]));
        }
    }
}
