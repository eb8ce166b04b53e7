/*
 * End-to-end tests that start the app as a phone through PhoneDriver, send it screen commands and
 * wait for text on the printed screens. Clockings go either to ServerFixture's server, whose
 * printed "clocking:" lines are checked, or to a URL with no server behind it, so that they get
 * stored on the phone. The preferences that each phone starts with set the staff ID, server,
 * cached sites and divisions, and stored failures.
 */
using System.Net;
using System.Text;
using System.Text.Json;

namespace LocationConfirm.Tests;

public class ClockingTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    const string SiteList = "1:::North Depot - Gate 2:::SENS-001;;;";
    /// <summary>
    /// A port that FreePort handed out and that nothing then listens on, so every call to this URL
    /// fails and the clocking is kept on the phone.
    /// </summary>
    static readonly string DeadServer = "http://127.0.0.1:" + ServerFixture.FreePort();

    /// <summary>
    /// The Server and Unit given here override the same keys in more. The GPS fix 51.5, -0.12 is
    /// set before any clocking, and the server's line later checks those values as latitude and
    /// longitude.
    /// </summary>
    static PhoneDriver StartPhone(string szServer, string szUnit, Dictionary<string, string>? more = null)
    {
        Dictionary<string, string> preferences = new(more ?? new()) { ["Server"] = szServer, ["Unit"] = szUnit };
        PhoneDriver phone = new(preferences: preferences);
        phone.WaitFor("== home");
        phone.Send("gps 51.5 -0.12");
        return phone;
    }

    /// <summary>
    /// Picker index 0 is the "&lt;Select Site&gt;" entry, so the first real site is index 1.
    /// </summary>
    static void Clock(PhoneDriver phone, string szButton, string szSiteShown, int nSite)
    {
        phone.Send("tap " + szButton);
        phone.WaitFor("== clientselect", szSiteShown);
        phone.Send("pick cbClients " + nSite);
        phone.Send("tap btnOK");
    }

    [Fact]
    public void ClockInSendsTheStaffMembersSiteAndDivision()
    {
        using PhoneDriver phone = StartPhone(server.Url, "1001", new() { ["Name"] = "Evretor" });
        phone.Send("tap btnClockIn");
        // For staff 1001 the server's list leaves out Main Office. That puts South Works - Loading
        // Bay at index 2, and the division Civils is index 1.
        string szScreen = phone.WaitFor("== clientselect", "2 South Works - Loading Bay", "1 Civils");
        Assert.DoesNotContain("Main Office", szScreen);
        phone.Send("pick cbClients 2");
        phone.Send("pick cbDivisions 1");
        phone.Send("tap btnOK");
        phone.WaitFor("== home", "Clocking Saved", "lblInfo: Success", "frmColour: LightGreen");
        server.WaitFor("wandID=SENS-004, buttonID=1001, direction=In, latitude=51.5, longitude=-0.12");
        // rotaid is read unencrypted by the server and arrives as "00".
        Assert.Contains("division=Civils, rotaid=00", server.Output);
    }

    [Fact]
    public void ClockOutSelectsTheSiteKeptAtClockInAndClearsIt()
    {
        using PhoneDriver phone = StartPhone(server.Url, "1002", new() { ["Site"] = "North Depot - Main Office" });
        phone.Send("tap btnClockOut");
        // Staff 1002 has no filter, so every current site is listed.
        phone.WaitFor("== clientselect", "1 North Depot - Gate 2 | 2* North Depot - Main Office | 3 South Works - Loading Bay");
        phone.Send("tap btnOK");
        phone.WaitFor("== home", "lblInfo: Success");
        server.WaitFor("wandID=SENS-002, buttonID=1002, direction=Out");
        phone.Send("tap btnClockOut");
        phone.WaitFor("== clientselect", "cbClients: 0* <Select Site>");
    }

    [Fact]
    public void RefreshFetchesTheSitesAndDivisionsAgain()
    {
        using PhoneDriver phone = StartPhone(server.Url, "1001", new() { ["Name"] = "Obsania", ["SiteList"] = "9:::Stale Site:::SENS-9;;;", ["Divisions"] = "" });
        phone.Send("tap btnClockIn");
        phone.WaitFor("== clientselect", "1 Stale Site");
        phone.Send("tap btnSites");
        string szScreen = phone.WaitFor("1 North Depot - Gate 2", "2 Rail");
        Assert.DoesNotContain("Stale Site", szScreen);
    }

    [Fact]
    public void ContinueWithNoSiteOrDivisionStaysAndCancelGoesBack()
    {
        using PhoneDriver phone = StartPhone(server.Url, "1003", new() { ["Name"] = "Evretor", ["SiteList"] = SiteList });
        phone.Send("tap btnClockIn");
        phone.WaitFor("== clientselect", "1 North Depot - Gate 2", "2 Rail");
        phone.Send("tap btnOK");
        phone.Send("pick cbClients 1");
        phone.WaitFor("== clientselect", "1* North Depot - Gate 2");
        // OK with a site but no division keeps the page open, just as OK with no site did. Back
        // then returns home and nothing is sent.
        phone.Send("tap btnOK");
        phone.Send("pick cbDivisions 2");
        phone.WaitFor("== clientselect", "2* Rail");
        phone.Send("tap btnBack");
        // The "\n" right after "]" proves both buttons are enabled, because a disabled button
        // prints " disabled" after its bracket.
        phone.WaitFor("== home", "btnClockIn: [Clock In]\n", "btnClockOut: [Clock Out]\n");
        Assert.DoesNotContain("buttonID=1003", server.Output);
        // Before a server's reply fills the site or division picker, nothing is selected in it.
        foreach (string? szSiteList in new[] { null, SiteList })
        {
            Dictionary<string, string> more = new() { ["Name"] = "Evretor" };
            if (szSiteList != null)
                more["SiteList"] = szSiteList;
            using PhoneDriver waiting = StartPhone(DeadServer, "1003", more);
            waiting.Send("tap btnClockIn");
            waiting.WaitFor("== clientselect");
            if (szSiteList != null)
                waiting.Send("pick cbClients 1");
            // The dead server never fills the pickers. OK on an empty selection must neither clock
            // nor leave the page, so Back still leads home.
            waiting.Send("tap btnOK");
            waiting.Send("tap btnBack");
            waiting.WaitFor("== home");
        }
    }

    [Fact]
    public void StoredClockingsSurviveARestartAndTransferInOrder()
    {
        // The phone is not declared with using here, so its Data folder can still be read after
        // the block below disposes it.
        PhoneDriver phone = StartPhone(DeadServer, "1004", new() { ["SiteList"] = SiteList });
        using (phone)
        {
            Clock(phone, "btnClockIn", "North Depot - Gate 2", 1);
            phone.WaitFor("Clockings Stored on the phone: 1", "frmColour: Orange");
            Clock(phone, "btnClockOut", "North Depot - Gate 2", 1);
            phone.WaitFor("Clockings Stored on the phone: 2", "btnTransfer: [Transfer]");
            phone.Quit();
        }
        string szFile = Path.Combine(phone.Data, "preferences.json");
        Dictionary<string, string> preferences = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(szFile))!;
        // Only the server changes. Stored failures keep the function path and get the new server
        // prefixed when they are sent again, so they reach the live server.
        preferences["Server"] = server.Url;
        using PhoneDriver again = new(phone.Data, preferences);
        again.WaitFor("== home", "Clockings Stored on the phone: 2", "frmColour: Orange");
        // A second tap while the transfer runs starts no second one.
        again.Send("tap btnTransfer");
        again.Send("tap btnTransfer");
        // The label's two lines, joined by \r\n, print with the second indented by four spaces,
        // because Describe rewrites \r\n that way.
        again.WaitFor("lblMessage: Clocking Saved\n    Clocking Saved", "frmColour: LightGreen");
        string szOutput = server.Output;
        // Split gives one more piece than there are matches, so Skip(1) leaving a single piece
        // means exactly one In clocking reached the server despite the two taps.
        Assert.Single(szOutput.Split("buttonID=1004, direction=In").Skip(1));
        Assert.True(szOutput.IndexOf("buttonID=1004, direction=In") < szOutput.IndexOf("buttonID=1004, direction=Out"));
    }

    [Fact]
    public void MoreThanFiveStoredClockingsTurnRed()
    {
        // Five failures in the FailData format of function:::error;;; are preset. The failed
        // clocking makes six, which is past the limit of five.
        string szFailData = string.Concat(Enumerable.Repeat("GetSQLData?TID=1:::refused;;;", 5));
        using PhoneDriver phone = StartPhone(DeadServer, "1005", new() { ["SiteList"] = SiteList, ["FailData"] = szFailData });
        Clock(phone, "btnClockIn", "North Depot - Gate 2", 1);
        phone.WaitFor("Clockings Stored on the phone: 6", "more than 5 clockings", "lblInfo: Failed", "frmColour: Red");
    }

    [Fact]
    public void ClockStopsWithNoStaffIdOrNoLocation()
    {
        using PhoneDriver phone = StartPhone(DeadServer, "", new() { ["SiteList"] = SiteList });
        Clock(phone, "btnClockIn", "North Depot - Gate 2", 1);
        phone.WaitFor("Please fill in your Staff ID", "frmColour: Red");
        phone.Send("tap btnStaffID");
        phone.Send("type txtStaffID 1006");
        phone.Send("tap btnOK");
        phone.Send("gps off");
        Clock(phone, "btnClockIn", "North Depot - Gate 2", 1);
        phone.WaitFor("Failed to get location. Contact supervisor", "lblInfo: Failed");
    }

    /// <summary>
    /// The server sets bit 0 of the digit when the phone's time is more than 5 minutes out, so OK1
    /// means misaligned time. A reply not starting with OK leaves lblInfo empty.
    /// </summary>
    [Theory]
    [InlineData("OK", "lblInfo: Success", "frmColour: LightGreen")]
    [InlineData("OK2", "lblInfo: Success", "frmColour: LightGreen")]
    [InlineData("OK1", "lblInfo: The phone time is not aligned with UK time.", "frmColour: Red")]
    [InlineData("NO1", "lblInfo: \n", "frmColour: Orange")]
    public void HandleClockReadsTheServersReply(string szReply, string szInfo, string szColour)
    {
        // A server of the test's own that gives this reply to the clocking.
        using HttpListener listener = new();
        string szUrl = "http://127.0.0.1:" + ServerFixture.FreePort();
        listener.Prefixes.Add(szUrl + "/");
        listener.Start();
        // GetContextAsync answers only the first request that reaches the listener, and answers it
        // with szReply.
        Task served = listener.GetContextAsync().ContinueWith(context =>
        {
            context.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes(szReply));
            context.Result.Response.Close();
        });
        using PhoneDriver phone = StartPhone(szUrl, "1007", new() { ["SiteList"] = SiteList, ["Divisions"] = "" });
        Clock(phone, "btnClockIn", "North Depot - Gate 2", 1);
        // This waits up to 30 seconds for the reply to be sent, then one more second so the app
        // can handle it before the screen is read.
        served.Wait(TimeSpan.FromSeconds(30));
        Thread.Sleep(1000);
        string szScreen = phone.WaitFor(szInfo, szColour, "btnClockIn: [Clock In]\n");
        // "Clocking Saved" must appear exactly when the reply starts with OK.
        Assert.Equal(szReply.StartsWith("OK"), szScreen.Contains("Clocking Saved"));
    }
}
