/*
 * Settings page that shows the server, name, ID and colours held in App.mp. On save it writes them
 * back to Preferences through SaveSettings, calls BrandPage on App.ip, then pops itself.
 */
namespace LocationConfirm.Views;
using LocationConfirm;

/// <summary>
/// Sets up the server and the company's branding.
/// </summary>
public partial class import : ContentPage
{
    public import()
    {
        InitializeComponent();
        txtServer.Text = App.mp.m_szServer;
        txtName.Text = App.mp.m_szName;
        txtID.Text = App.mp.m_szID;
        txtColour.Text = App.mp.m_szColour;
        txtTextColour.Text = App.mp.m_szTextColour;
    }

    private void btnSave_Clicked(object sender, EventArgs e)
    {
        // An empty server stops the save, because CallServerFunctionRetry builds every request URL
        // from m_szServer.
        if (string.IsNullOrEmpty(txtServer.Text))
        {
            DisplayAlert("Server", "Please enter the server address", "Close");
            return;
        }
        App.mp.m_szServer = txtServer.Text;
        App.mp.m_szName = txtName.Text ?? "";
        App.mp.m_szID = txtID.Text ?? "";
        App.mp.m_szColour = txtColour.Text ?? "";
        App.mp.m_szTextColour = txtTextColour.Text ?? "";
        App.mp.SaveSettings();
        App.ip.BrandPage();
        Navigation.PopAsync();
    }
}
