/*
 * Runs the main clocking screen. Clock waits for a GPS fix, builds a query string of encrypted
 * values and passes it to App.mp.CallServerFunctionRetry, with HandleClock and HandleClockFail as
 * the reply handlers. Clockings that fail are added to the shared App.fds list and saved through
 * App.mp. SendFailData, HandleClock2 and HandleClockFail2 then resend them one at a time from the
 * front of the list, and bSending stops a second chain from starting. The status frame shows the
 * stored count: orange for one to five clockings and red for more than five.
 */
namespace LocationConfirm.Views;
using LocationConfirm;
using Shiny.Push;
using Shiny.Hosting;
using System.IO.IsolatedStorage;

public partial class home : ContentPage
{
    /// <summary>
    /// Holds the most recently constructed page, so other code can reach it without a reference;
    /// the constructor also stores it in App.ip.
    /// </summary>
    public static home ip;
    // True while a chain of stored clockings is being sent.
    private bool bSending;
    public home()
	{
		InitializeComponent();
        ip = this;

        App.ip = this;
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        BrandPage();
        // With no server configured, the import page is pushed on top so that setup can happen
        // before any clocking.
        if (App.mp.m_szServer == "")
        {
            Navigation.PushAsync(new import());
        }
        // Shows the state of the stored queue at startup, for example 6 stored gives red, 3 gives
        // orange and 0 gives green.
        if (App.fds.Count > 5)
        {
            lblMessage.Text += "Clockings Stored on the phone: " + App.fds.Count.ToString() + "\r\nThere are more than 5 clockings stored on your phone. Please contact the office and relay the error message on screen";
            lblInfo.Text = "";
            btnTransfer.IsVisible = true;
            imgInfo.IsVisible = false;
            imgInfo.Source = "cross.png";
            frmColour.BackgroundColor = Colors.Red;
        }
        else if (App.fds.Count > 0)
        {
            lblMessage.Text += "Clockings Stored on the phone: " + App.fds.Count.ToString() + "\r\nThese clockings can be transferred when your phone signal has improved using the button available. An attempt will also be made when you next clock. There is no need to contact the office.";
            lblInfo.Text = "Try again later";
            btnTransfer.IsVisible = true;
            imgInfo.IsVisible = false;
            imgInfo.Source = "cross.png";
            frmColour.BackgroundColor = Colors.Orange;

        }
        else
        {
            lblMessage.Text += "Clockings Stored on the phone: " + App.fds.Count.ToString() + "\r\n";
            lblInfo.Text = "";
            btnTransfer.IsVisible = false;
            imgInfo.IsVisible = false;
            imgInfo.Source = "tick.png";
            frmColour.BackgroundColor = Colors.LightGreen;
        }
    }

    /// <summary>
    /// Colours every action button from the hex colour strings held on App.mp, and right-aligns the
    /// company name.
    /// </summary>
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        lblCompany.HorizontalOptions = LayoutOptions.End;
        btnClockIn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnClockIn.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnClockOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnClockOut.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnStaffID.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnStaffID.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnTransfer.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnTransfer.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    /// <summary>
    /// Only starts the first send; HandleClock2 continues with the rest. Starts nothing while that
    /// chain is still running. Always returns true, even when nothing is queued.
    /// </summary>
    public bool SendFailData()
    {
        if (App.fds.Count > 0 && !bSending)
        {
            bSending = true;
            FailData fd = (FailData)App.fds[0];
            App.mp.CallServerFunctionRetry(fd.function, false, HandleClock2, HandleClockFail2, true);
        }
        return true;
    }

    /// <summary>
    /// Any reply that reaches this handler counts as accepted, so szIn is not inspected.
    /// </summary>
    public bool HandleClock2(string szIn)
    {
        // The front item is removed and the list saved before the next send, so that fds[0] is the
        // next stored clocking and storage no longer holds the one just sent.
        App.fds.RemoveAt(0);
        App.mp.SaveFailData();
        lblMessage.Text += "Clocking Saved\r\n";
        lblInfo.Text = "Success";
        btnTransfer.IsVisible = false;
        imgInfo.IsVisible = true;
        imgInfo.Source = "tick.png";
        frmColour.BackgroundColor = Colors.LightGreen;
        // Keeps the chain going until the list is empty; only then is bSending cleared, so
        // SendFailData can start a new chain.
        if (App.fds.Count > 0)
        {
            FailData fd = (FailData)App.fds[0];
            App.mp.CallServerFunctionRetry(fd.function, false, HandleClock2, HandleClockFail2, true);
        }
        else bSending = false;
        return true;


    }

    /// <summary>
    /// Re-enables the clock buttons first, because every outcome of a reply ends the clocking
    /// attempt.
    /// </summary>
    public bool HandleClock(string szIn)
    {
        btnClockIn.IsEnabled = true;
        btnClockOut.IsEnabled = true;
        // A two-character reply of any content counts as saved; after a success the stored list is
        // reloaded and resending begins.
        if (szIn.Length == 2)
        {
            lblMessage.Text += "Clocking Saved\r\n";
            lblInfo.Text = "Success";
            btnTransfer.IsVisible = false;
            imgInfo.IsVisible = true;
            imgInfo.Source = "tick.png";
            frmColour.BackgroundColor = Colors.LightGreen;
            App.mp.LoadFailData();
            SendFailData();
        }
        else if (szIn.Length >= 3)
        {
            // The third character is parsed and only its lowest bit is tested, so "OK1" or "OK3"
            // shows the red time warning while "OK0" or "OK2" is a plain success.
            if ((App.mp.Int32Parse(szIn.Substring(2, 1)) & 1) == 1 && szIn.Substring(0, 2) == "OK")
            {
                lblMessage.Text += "Clocking Saved\r\n";
                lblInfo.Text = "The phone time is not aligned with UK time. Falsification of hours is a disciplinary offence.";
                btnTransfer.IsVisible = false;
                imgInfo.IsVisible = true;
                imgInfo.Source = "tick.png";
                frmColour.BackgroundColor = Colors.Red;
                App.mp.LoadFailData();
                SendFailData();
            }
            else if (szIn.Substring(0, 2) == "OK")
            {
                lblMessage.Text += "Clocking Saved\r\n";
                lblInfo.Text = "Success";
                btnTransfer.IsVisible = false;
                imgInfo.IsVisible = true;
                imgInfo.Source = "tick.png";
                frmColour.BackgroundColor = Colors.LightGreen;
                App.mp.LoadFailData();
                SendFailData();
            }
        }
        // Replies shorter than two characters, or longer ones not starting with "OK", change
        // nothing but the buttons.
        return true;

    }

    /// <summary>
    /// Adds the new failed clocking to the end of the stored list and saves it before reporting, so
    /// the count shown already includes it.
    /// </summary>
    public bool HandleClockFail(FailData fd)
    {
        App.fds.Add(fd);
        App.mp.SaveFailData();
        if (App.fds.Count > 5)
        {
            lblMessage.Text += "Clockings Stored on the phone: " + App.fds.Count.ToString() + "\r\nError:" + fd.error + "\r\nThere are more than 5 clockings stored on your phone. Please contact the office and relay the error message on screen";
            lblInfo.Text = "Failed";
            btnTransfer.IsVisible = true;
            imgInfo.IsVisible = false;
            imgInfo.Source = "cross.png";
            frmColour.BackgroundColor = Colors.Red;

        }
        else
        {
            lblMessage.Text += "Clockings Stored on the phone: " + App.fds.Count.ToString() + "\r\nError:" + fd.error + "\r\nThese clockings can be transferred when your phone signal has improved using the button available. An attempt will also be made when you next clock. There is no need to contact the office.";
            lblInfo.Text = "Try again later";
            btnTransfer.IsVisible = true;
            imgInfo.IsVisible = false;
            imgInfo.Source = "cross.png";
            frmColour.BackgroundColor = Colors.Orange;

        }
        btnClockIn.IsEnabled = true;
        btnClockOut.IsEnabled = true;
        return true;

    }

    /// <summary>
    /// The failed item is still at the front of the list, so nothing is added and the count is
    /// unchanged. Clearing bSending lets the transfer button or the next clocking start the chain
    /// again.
    /// </summary>
    public bool HandleClockFail2(FailData fd)
    {
        bSending = false;
        if (App.fds.Count > 5)
        {
            lblMessage.Text += "Clockings Stored on the phone: " + App.fds.Count.ToString() + "\r\nError:" + fd.error + "\r\nThere are more than 5 clockings stored on your phone. Please contact the office and relay the error message on screen";
            lblInfo.Text = "Failed";
            btnTransfer.IsVisible = true;
            imgInfo.IsVisible = false;
            imgInfo.Source = "cross.png";
            frmColour.BackgroundColor = Colors.Red;

        }
        else
        {
            lblMessage.Text += "Clockings Stored on the phone: " + App.fds.Count.ToString() + "\r\nError:" + fd.error + "\r\nThese clockings can be transferred when your phone signal has improved using the button available. An attempt will also be made when you next clock. There is no need to contact the office.";
            lblInfo.Text = "Try again later";
            btnTransfer.IsVisible = true;
            imgInfo.IsVisible = false;
            imgInfo.Source = "cross.png";
            frmColour.BackgroundColor = Colors.Orange;
        }
        return true;
    }

    /// <summary>
    /// Only re-enables the clock buttons and leaves the status display as it is.
    /// </summary>
    public void Cancelled()
    {
        btnClockIn.IsEnabled = true;
        btnClockOut.IsEnabled = true;
    }


    public async void Clock(string dirn, string sensor, string szSite, string divisionID, string divisionDescription)
    {
        // Without a Staff ID no location is requested and nothing is sent.
        if (App.mp.m_szUnit == "")
        {
            lblMessage.Text += "Please fill in your Staff ID before using this feature. If you cannot change the ID contact your supervisor";
            lblInfo.Text = "Failed";
            btnTransfer.IsVisible = false;
            imgInfo.IsVisible = true;
            imgInfo.Source = "cross.png";
            frmColour.BackgroundColor = Colors.Red;
            btnClockIn.IsEnabled = true;
            btnClockOut.IsEnabled = true;
            return;
        }
        // Only the text before " - " is shown, so "Riverside - Gate 2" is displayed as
        // "Riverside", while the full szSite is what gets stored in Preferences.
        int nIndexDash = szSite.IndexOf(" - ");
        string szClientName = szSite;
        if (nIndexDash >= 0)
            szClientName = szSite.Substring(0, nIndexDash);
        lblMessage.Text = "Site selected: " + szClientName + "\r\n";
        lblMessage.Text += "Awaiting location co-ordinates...\r\n";
        lblInfo.Text = "";
        btnTransfer.IsVisible = false;
        imgInfo.IsVisible = false;
        imgInfo.Source = "cross.png";
        frmColour.BackgroundColor = Colors.Orange;

        // The clocking time is taken before the location wait of up to 20 seconds, so wandtime can
        // be earlier than geotime.
        DateTime dt = DateTime.Now;
        try
        {
            Location location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(20)));
            // A null fix ends the attempt quietly: the buttons are re-enabled and no message is
            // added.
            if (location != null)
            {
                DateTime dtGeo = location.Timestamp.DateTime.ToLocalTime();
                lblMessage.Text += "Location found\r\n";
                lblMessage.Text += "Sending clocking data to server...\r\n";
                btnTransfer.IsVisible = false;
                imgInfo.IsVisible = false;
                imgInfo.Source = "cross.png";
                frmColour.BackgroundColor = Colors.Orange;
                string szRotaid = "00";
                // Fixes that report a mock provider are sent with rotaid "10" in place of "00";
                // rotaid is the only parameter sent without encryption.
                if (location.IsFromMockProvider == true)
                    szRotaid = "10";
                string CallPath = "MultiQRAndLocateDivision?wandtime=" + App.Encrypt(dt.ToString("yyyy-MM-dd HH:mm:ss")) + "&wandID=" + App.Encrypt(sensor) + "&buttonID="
                    + App.Encrypt(App.mp.m_szUnit) + "&direction=" + App.Encrypt(dirn) + "&latitude=" + App.Encrypt(location.Latitude.ToString()) + "&longitude=" + App.Encrypt(location.Longitude.ToString()) + "&geotime="
                    + App.Encrypt(dtGeo.ToString("yyyy-MM-dd HH:mm:ss")) + "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) + "&division=" + App.Encrypt(divisionDescription) + "&rotaid=" + szRotaid;
                // Returns before the reply arrives. HandleClock or HandleClockFail re-enables the
                // buttons and updates the display later.
                App.mp.CallServerFunctionRetry(CallPath, false, HandleClock, HandleClockFail, true);
                // The site and division are kept after clocking in and cleared on clocking out,
                // without waiting for the server reply.
                if (dirn == "In")
                    Preferences.Default.Set<string>("Site", szSite);
                else Preferences.Default.Set<string>("Site", "");
                // A direction of "In" stores the division, and any other direction clears it.
                Preferences.Default.Set<string>("Division", dirn == "In" ? divisionDescription : "");
            }
            else
            {
                btnClockIn.IsEnabled = true;
                btnClockOut.IsEnabled = true;
            }
        }
        catch
        {
            // Any exception in the try block ends up here, including one from building the query
            // or from the send call, not only from the location request. Two specific company
            // names get different wording.
            if (App.mp.m_szName == "Evretor" || App.mp.m_szName == "Obsania")
            {
                lblMessage.Text += "Failed to get location. Please request Site Foreman to log you in. Contact the office and advise on error.";
            }
            else
            {
                lblMessage.Text += "Failed to get location. Contact supervisor";
            }
            lblInfo.Text = "Failed";
            btnTransfer.IsVisible = false;
            imgInfo.IsVisible = true;
            imgInfo.Source = "cross.png";
            frmColour.BackgroundColor = Colors.Red;
            btnClockIn.IsEnabled = true;
            btnClockOut.IsEnabled = true;

        }
    }

    void ClockIn_Tapped(System.Object sender, System.EventArgs e)
    {
        // The direction string passed here is what Clock later compares with "In".
        Navigation.PushAsync(new clientselect(this, "In"));
    }

    void ClockOut_Tapped(System.Object sender, System.EventArgs e)
    {
        Navigation.PushAsync(new clientselect(this, "Out"));
    }

    private void btnStaffID_Clicked(object sender, EventArgs e) => Navigation.PushAsync(new staffid(this));

    /// <summary>
    /// Clears the display, reloads the stored clockings from storage and starts resending; this
    /// does nothing if a chain is already running.
    /// </summary>
    private void btnTransfer_Clicked(object sender, EventArgs e)
    {
        lblMessage.Text = "";
        lblInfo.Text = "";
        frmColour.BackgroundColor = Colors.Orange;
        App.mp.LoadFailData();
        SendFailData();
    }
}
