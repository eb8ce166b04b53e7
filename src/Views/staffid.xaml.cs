/*
 * Page that edits the staff ID kept in App.mp.m_szUnit. OK saves the ID and closes the page, while
 * Back closes it unsaved and calls Cancelled on the home page it was given.
 */
namespace LocationConfirm.Views;
using LocationConfirm;

public partial class staffid : ContentPage
{
    private home m_hm;

    public staffid(home hm)
    {
        InitializeComponent();
        m_hm = hm;
        txtStaffID.Text = App.mp.m_szUnit;
    }

    private void OK_Tapped(object sender, EventArgs e)
    {
        App.mp.m_szUnit = txtStaffID.Text ?? "";
        App.mp.SaveSettings();
        Navigation.PopAsync();
    }

    private void Back_Tapped(object sender, EventArgs e)
    {
        Navigation.PopAsync();
        m_hm.Cancelled();
    }
}
