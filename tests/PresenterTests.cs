/*
 * Drives the tour presenter and its modal dialog from tests. Because DisplayTour blocks until its
 * dialog closes, WhileOpen starts a WinForms timer first. The timer's tick runs inside the
 * dialog's message loop, finds the open PresenterForm, runs the test's action and closes the form,
 * which lets DisplayTour return. NewPresenter fills in every required setting, and tests then
 * change or blank single settings. GetField and Navigated use reflection to reach the form's
 * private browsers and to raise the browser's protected navigation handler.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Intuit.Applications.TourPresenter;
using Xunit;

namespace TourPresenter.Tests
{
    /// <summary>
    /// Tests that open the tour's dialog; they share the display, so they run one at a time.
    /// </summary>
    [Collection("Forms")]
    public class PresenterTests
    {
        /// <summary>
        /// Every setting that MissingSettingStopsTourBeforeFormOpens blanks gets a non-empty value
        /// here, so each case there fails on its one blanked setting only.
        /// </summary>
        internal static PresenterClass NewPresenter(string tourType)
        {
            PresenterClass presenter = new PresenterClass();
            presenter.Configuration.Product = Product.Lacerte;
            presenter.Configuration.Year = "2026";
            presenter.Configuration.CAN = "CAN1";
            presenter.Input.TourType = tourType;
            presenter.Input.Trigger = "MAF";
            presenter.Input.Url = "http://tours.example/tour/1.2/ti/start.html";
            return presenter;
        }

        /// <summary>
        /// Calls DisplayTour and, once its dialog is open, runs the action on it, then closes it.
        /// </summary>
        internal static void WhileOpen(PresenterClass presenter, Action<PresenterForm> action)
        {
            Exception failure = null;
            // The 100 ms interval gives DisplayTour time to show the dialog before the tick looks
            // for it.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Stopping first means the action runs only once, even though the timer keeps
                // running inside the modal loop.
                timer.Stop();
                // This lookup sits outside the try, so a missing or duplicate form is not captured
                // in failure.
                PresenterForm form = Application.OpenForms.OfType<PresenterForm>().Single();
                // Exceptions thrown inside the message loop are kept and rethrown after
                // DisplayTour returns, so a failed assertion does not leave the modal dialog open.
                try { action(form); }
                catch (Exception exception) { failure = exception; }
                // The action may already have closed the form, as the exit-page test does.
                if (form.Visible) form.Close();
            };
            timer.Start();
            presenter.DisplayTour();
            timer.Dispose();
            // Wrapping keeps the assertion's own exception as the inner exception.
            if (failure != null) throw new Exception("While the dialog was open", failure);
        }

        internal static T GetField<T>(PresenterForm form, string name)
        {
            // The binding flags limit the lookup to non-public instance fields declared on
            // PresenterForm.
            return (T)typeof(PresenterForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Raises the browser's Navigated event, as the browser would once it reaches the URL.
        /// </summary>
        internal static void Navigated(PresenterForm form, string url)
        {
            // Invoking the protected OnNavigated handler raises Navigated on the form's
            // WebBrowserCtrl without loading any page.
            typeof(WebBrowser).GetMethod("OnNavigated", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(GetField<WebBrowser>(form, "WebBrowserCtrl"), new object[] { new WebBrowserNavigatedEventArgs(new Uri(url)) });
        }

        [Fact]
        public void DisplayTourOpensModalDialogWithTitle()
        {
            PresenterClass presenter = NewPresenter("ti");
            string title = null;
            WhileOpen(presenter, form => { Assert.True(form.Modal); title = form.Text; });
            // With no TourTitle set, the expected title comes from the tour type, which is given
            // here in lower case.
            Assert.Equal("Tax Import Tour", title);

            presenter.Configuration.TourTitle = "Welcome";
            WhileOpen(presenter, form => title = form.Text);
            Assert.Equal("Welcome", title);
        }

        [Fact]
        public void NavigatedTracksPagesAndExitPageClosesDialog()
        {
            PresenterClass presenter = NewPresenter("TI");
            PresenterForm tour = null;
            WhileOpen(presenter, form =>
            {
                tour = form;
                Navigated(form, "http://tours.example/tour/1.2/ti/page1.html");
                // This page adds a query string and a new version segment; the expected LastUrl
                // drops the query, and Version follows the latest URL.
                Navigated(form, "http://tours.example/tour/1.3/ti/page2.html?step=2");
                // Reaching the exit page is expected to close the dialog and to stay out of
                // History.
                Navigated(form, "http://tours.example/tour/1.3/ti/ExitPage.html");
                Assert.False(form.Visible);
            });
            Assert.Equal("page2.html", tour.LastUrl);
            Assert.Equal(new[] { "page1.html", "page2.html" }, tour.History);
            Assert.Equal("1.3", tour.Version);
        }

        [Fact]
        public void GetFinalUrlAppendsSettings()
        {
            PresenterClass presenter = NewPresenter("TI");
            // The settings are expected appended to the input URL as one query string in a fixed
            // order, with the presenter's own version first.
            Assert.Equal("http://tours.example/tour/1.2/ti/start.html?VERSION=1.6.0&PRODUCT=Lacerte&CAN=CAN1&TOURTYPE=TI&TRIGGER=MAF",
                presenter.GetFinalURL());
        }

        /// <summary>
        /// Mono's browser keeps no document, so the chat link itself can't be read back here.
        /// </summary>
        [Fact]
        public void OnlyNonImportTourOfKnownProductShowsHelpBar()
        {
            PresenterClass presenter = NewPresenter("Pagetour");
            presenter.Configuration.Product = Product.ProSeries;
            WhileOpen(presenter, form =>
            {
                WebBrowser helpBar = GetField<WebBrowser>(form, "HelpBarWebBrowser");
                Assert.True(helpBar.Visible);
                // The form itself is expected as the help bar's scripting object, which is how the
                // page's links reach the form.
                Assert.Same(form, helpBar.ObjectForScripting);
            });

            presenter.Input.TourType = "Dual";
            // With tour type Dual the help bar is expected to be hidden.
            WhileOpen(presenter, form => Assert.False(GetField<WebBrowser>(form, "HelpBarWebBrowser").Visible));

            presenter.Input.TourType = "Pagetour";
            // An enum value with no named member is expected to make DisplayTour throw before any
            // dialog opens, so the call needs no WhileOpen.
            presenter.Configuration.Product = (Product)99;
            Assert.Throws<InvalidOperationException>(() => presenter.DisplayTour());
        }

        [Theory]
        [InlineData("CAN")]
        [InlineData("Year")]
        [InlineData("TourType")]
        [InlineData("Url")]
        [InlineData("Trigger")]
        public void MissingSettingStopsTourBeforeFormOpens(string name)
        {
            PresenterClass presenter = NewPresenter("TI");
            // CAN and Year sit on Configuration and the other three on Input; reflection sets the
            // named property on whichever object holds it.
            object part = name == "CAN" || name == "Year" ? (object)presenter.Configuration : presenter.Input;
            // Trigger is set to null rather than empty, so the cases cover a null setting as well
            // as an empty one.
            part.GetType().GetProperty(name).SetValue(part, name == "Trigger" ? null : "");
            ArgumentException exception = Assert.ThrowsAny<ArgumentException>(() => presenter.DisplayTour());
            // ParamName must name the blanked setting, and no form may be open, which shows the
            // check runs before the dialog is created.
            Assert.Equal(name, exception.ParamName);
            Assert.Empty(Application.OpenForms);
        }
    }
}
