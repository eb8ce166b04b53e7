/*
 * Each test starts the app through PhoneDriver, which gives it a fresh data folder unless an
 * earlier run's folder is passed in. Some tests first seed preferences or an older property store.
 * They then send commands and wait for text on the printed screen. Tests that call Quit and start
 * again on the same Data folder check what the app kept between runs.
 */
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Xml;

namespace LocationConfirm.Tests;

public class StartTests
{
    [Fact]
    public void ImportPageIsOnTopOnlyWithNoServer()
    {
        using (PhoneDriver phone = new())
            phone.WaitFor("== import", "txtServer: <>");
        using (PhoneDriver phone = new(preferences: new() { ["Server"] = "http://127.0.0.1:9" }))
            phone.WaitFor("== home", "lblCompany: sytaVan Ltd");
    }

    [Theory]
    [InlineData(0, "frmColour: LightGreen", "Clockings Stored on the phone: 0")]
    [InlineData(5, "frmColour: Orange", "Try again later")]
    [InlineData(6, "frmColour: Red", "more than 5 clockings")]
    public void HomeShowsTheStoredClockings(int nStored, string szColour, string szMessage)
    {
        // With nStored 5, five identical failed-call entries go into FailData, which the home page
        // counts as stored clockings. At 6 the screen turns red.
        string szFailData = string.Concat(Enumerable.Repeat("GetSQLData?TID=1:::refused;;;", nStored));
        using PhoneDriver phone = new(preferences: new() { ["Server"] = "http://127.0.0.1:9", ["FailData"] = szFailData });
        string szScreen = phone.WaitFor("== home", szColour, szMessage);
        // The Transfer button shows only when at least one clocking is stored.
        Assert.Equal(nStored > 0, szScreen.Contains("btnTransfer: [Transfer]"));
    }

    [Fact]
    public void ImportPageSavesTheSettingsAndRefusesAnEmptyServer()
    {
        using (PhoneDriver phone = new())
        {
            phone.WaitFor("== import");
            phone.Send("type txtName Acme Ltd");
            // Saving with no server typed must leave the import page up. The wait on the colour
            // field confirms the import page is still showing.
            phone.Send("tap btnSave");
            phone.Send("type txtColour #FF0000");
            phone.WaitFor("== import", "txtColour: <#FF0000>");
            phone.Send("type txtServer http://127.0.0.1:9");
            phone.Send("tap btnSave");
            phone.WaitFor("== home", "lblCompany: Acme Ltd");
            // Quit lets the app end normally before a second run reads the same data folder.
            phone.Quit();
            using PhoneDriver again = new(phone.Data);
            again.WaitFor("== home", "lblCompany: Acme Ltd");
        }
    }

    [Fact]
    public void StaffIdPageSavesTheIdAndCancelKeepsIt()
    {
        using PhoneDriver phone = new(preferences: new() { ["Server"] = "http://127.0.0.1:9" });
        phone.WaitFor("== home");
        phone.Send("tap btnStaffID");
        phone.Send("type txtStaffID 42");
        phone.Send("tap btnOK");
        phone.WaitFor("== home");
        phone.Send("tap btnStaffID");
        phone.Send("type txtStaffID 7");
        // Back must discard the 7 just typed, so the later run still shows 42.
        phone.Send("tap btnBack");
        phone.WaitFor("== home");
        phone.Quit();
        using PhoneDriver again = new(phone.Data);
        again.WaitFor("== home");
        again.Send("tap btnStaffID");
        again.WaitFor("== staffid", "txtStaffID: <42>");
    }

    [Fact]
    public void StartTakesTheOlderAppsSavedProperties()
    {
        using PhoneDriver first = new();
        first.WaitFor("== import");
        first.Quit();
        // The older app's store is the isolated store that the app itself opened on this phone.
        string szStore = Directory.GetDirectories(Path.Combine(first.Data, "IsolatedStorage"), "AppFiles", SearchOption.AllDirectories).Single();
        using (FileStream stream = File.Create(Path.Combine(szStore, "PropertyStore.forms")))
        using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
            new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(writer, new Dictionary<string, object> { ["Server"] = "http://127.0.0.1:9", ["Name"] = "Older Ltd" });
        // With preferences.json gone, the name on the home page can come only from the older
        // binary property store.
        File.Delete(Path.Combine(first.Data, "preferences.json"));
        using PhoneDriver phone = new(first.Data);
        phone.WaitFor("== home", "lblCompany: Older Ltd");
    }

    [Fact]
    public async Task PushMessagesBecomeNotificationsOnTheGeneralChannel()
    {
        // In this process no activity is current, as when the app is in the background: nothing is posted.
        await new PushDelegate().OnReceived(new Shiny.Push.PushNotification(new Shiny.Push.Notification("Rota", "Shift changed")));
        using PhoneDriver phone = new();
        phone.WaitFor("== import");
        phone.Send("push Rota | Shift changed");
        phone.Send("push Site | Gate 2 closed");
        // Screen runs from the last "== " to the end of the output, so notification lines printed
        // after the import page count as part of it.
        phone.WaitFor("** notification on channel General: Rota | Shift changed", "** notification on channel General: Site | Gate 2 closed");
    }
}
