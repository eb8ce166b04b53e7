/*
 * Lets the user pick a site, and for two specific company names also a division, before clocking
 * in or out, then hands the choice back to the home page through Clock or Cancelled. Sites and
 * divisions come from Preferences when cached; otherwise they are fetched from the server. Site
 * loading is a chain of two server calls: HandleFilter stores every site, then HandleReturn
 * narrows them to the current unit's allowed clients, caches the result and fills the picker
 * through Sites. Divisions follow a single call into Divisions. Both pickers put a placeholder at
 * index 0, so picker index minus one selects the matching row in the backing list or array.
 */
using brariTia_v3.Utilities;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using System;

namespace LocationConfirm.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class clientselect : ContentPage
    {
        /// <summary>
        /// Raw site rows from the server as [name, sensor, DOC_ID]; kept until HandleReturn filters
        /// them.
        /// </summary>
        private string[][] szAllSites;
        /// <summary>
        /// Sites shown in cbClients, in picker order after the placeholder; App.m_szSites points at
        /// this same list.
        /// </summary>
        private List<FilteredSite> szFilteredSites = new List<FilteredSite>();
        private string[][] szFilter;
        /// <summary>
        /// Division rows as [description, DOC_ID], aligned with cbDivisions items from index 1.
        /// </summary>
        private string[][] szDivisionRows;
        /// <summary>
        /// "In" or "Out"; only "Out" preselects the stored site and division.
        /// </summary>
        private string m_dirn = "In";
        private bool bShowDivisions;

        private home m_hm;

        public clientselect(home hm, string dirn)
        {
            InitializeComponent();

            // Must be set before BrandPage, which hides the division controls when this flag is
            // false.
            if(App.mp.m_szName == "Evretor" || App.mp.m_szName == "Obsania")
            {
                bShowDivisions = true;
            }

            BrandPage();

            m_hm = hm;
            m_dirn = dirn;
            //Lay out the views.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);            

            szFilteredSites.Clear();


            if (Preferences.Default.ContainsKey("SiteList"))
            { //We already have some sites, so use them rather than request new ones
                // Cached rows follow the ID:::site:::OnlineID;;; layout written by HandleReturn,
                // hence the column order here.
                foreach (string[] row in App.mp.getReturnedRows(Preferences.Default.Get("SiteList", "")))
                {
                    FilteredSite tmp = new FilteredSite();
                    tmp.ID = row[0];
                    tmp.site = row[1];
                    tmp.OnlineID = row[2];
                    szFilteredSites.Add(tmp);
                }
                // The App list and szFilteredSites become the same object, so OK_Tapped indexes
                // what Sites displayed.
                App.m_szSites = szFilteredSites;
                Sites(App.m_szSites);
            }
            else
            {//No stored sites so request from server.
                string szSQL = "select a2.InternalAreasDescription + ' - ' + a1.CAREROOMSNAME as name, a2.InternalAreasSensor, a1.DOC_ID from TEMPLATE_1005 as a1, TEMPLATE_40030 as a2 where a1.CAREROOMSFORMERRESIDENT=0 and a1.DOC_ID>0 and a1.DOC_ID=a2.InternalAreasRefID order by name";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1005&szSQL=" + App.Encrypt(szSQL), false, HandleFilter, HandleFail, true);
            }
            if(Preferences.Default.ContainsKey("Divisions"))
            {
                App.m_szDivisions = Preferences.Default.Get("Divisions", "");
                Divisions(App.m_szDivisions);
                
            }
            else
            {
                //No stored divisions so request from server.
                string szSQL = "select DivisionDescription, DOC_ID from TEMPLATE_60157 order by DivisionDescription";
                App.mp.CallServerFunctionRetry("GetSQLData?TID=60157&szSQL=" + App.Encrypt(szSQL), false, HandleDivisions, HandleFail, true);
            }
        }
        public void BrandPage()
        {
            //Branding
            
            lblCompany.Text = App.mp.m_szName;
            
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnOK.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnOK.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSites.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSites.TextColor = Color.FromHex(App.mp.m_szTextColour);
            if(!bShowDivisions)
            {
                lblDivisions.IsVisible= false;
                cbDivisions.IsVisible= false;
            }
        }



        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        /// <summary>
        /// First step of the site load: it saves every site, then asks for the staff-to-client
        /// links of the current unit, whose result goes to HandleReturn.
        /// </summary>
        public bool HandleFilter(string szIn)
        {
            szAllSites = App.mp.getReturnedRows(szIn);

            // Single quotes in the unit value are doubled so it stays one string literal in the
            // query.
            string szSQL = "select a1.StaffClientXRefStaffId, a1.StaffClientXRefClientId from template_60197 as a1, template_1006 as a2 where a1.StaffClientXRefStaffId=a2.DOC_ID and a2.CARERSOnlineID='" + (App.mp.m_szUnit ?? "").Replace("'", "''") + "'";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60197&szSQL=" + App.Encrypt(szSQL), false, HandleReturn, HandleFail,true);
            return true;
        }

        /// <summary>
        /// Builds the visible site list by matching each site's DOC_ID against the client id column
        /// of the link rows. If a site matches two link rows it is added twice. Example: sites A, B
        /// and C with links only for B gives just B.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            szFilteredSites.Clear();
            szFilter = App.mp.getReturnedRows(szIn);
            // An empty link result means the unit has no restriction, so every site is kept.
            if (szFilter.Length > 0)
            {
                foreach (string[] siteRow in szAllSites)
                {
                    foreach (string[] filterRow in szFilter)
                    {
                        if (siteRow[2] == filterRow[1])
                        {
                            FilteredSite tmp = new FilteredSite();
                            tmp.ID = siteRow[2];
                            tmp.site = siteRow[0]; //Name
                            tmp.OnlineID = siteRow[1];
                            szFilteredSites.Add(tmp);
                        }
                    }
                }
            }
            else //No site filtering required
            {
                foreach (string[] siteRow in szAllSites)
                {
                    FilteredSite tmp = new FilteredSite();
                    tmp.ID = siteRow[2];
                    tmp.site = siteRow[0]; //Name
                    tmp.OnlineID = siteRow[1];
                    szFilteredSites.Add(tmp);
                }
            }
            App.m_szSites = szFilteredSites;
            // Serialises the list in the layout the constructor reads back. Example: ID 7, site
            // "North - Room 1", OnlineID S1 gives "7:::North - Room 1:::S1;;;".
            string szTmp = "";
            foreach(FilteredSite sitefs in szFilteredSites)
            {
                szTmp += sitefs.ID + ":::";
                szTmp += sitefs.site + ":::";
                szTmp += sitefs.OnlineID + ";;;";
            }
            Preferences.Default.Set("SiteList", szTmp);
            return Sites(szFilteredSites);
        }

        /// <summary>
        /// Caches the raw server text unparsed; Divisions parses it on each load.
        /// </summary>
        public bool HandleDivisions(string szIn)
        {
            App.m_szDivisions = szIn;
            Preferences.Default.Set("Divisions", App.m_szDivisions);
            return Divisions(szIn);
        }
        /// <summary>
        /// Rebuilds the picker with the placeholder first. A stored "Site" name selects a matching
        /// entry, but only when clocking out. When names repeat, the last match wins.
        /// </summary>
        public bool Sites(List<FilteredSite> szIn)
        {
            //Lay out the sites.
            if (szIn != null)
            {
                cbClients.Items.Clear();
                cbClients.Items.Add("<Select Site>");
                cbClients.SelectedIndex = 0;
                int idx = 1;
                string szStored = "";

                if(Preferences.Default.ContainsKey("Site"))
                {
                    szStored = Preferences.Default.Get("Site", "");
                }

                foreach (FilteredSite sitefs in szIn)
                {
                    cbClients.Items.Add(sitefs.site);
                    if(szStored == sitefs.site && m_dirn=="Out")
                    {
                        cbClients.SelectedIndex = idx;
                    }
                    idx++;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses the division text, fills the picker after its placeholder and preselects the
        /// stored "Division" description when clocking out.
        /// </summary>
        public bool Divisions(string szIn)
        {
            if (szIn != null)
            {
                cbDivisions.Items.Clear();
                cbDivisions.Items.Add("<Select Division>");
                cbDivisions.SelectedIndex = 0;
                szDivisionRows = App.mp.getReturnedRows(szIn);
                int idx = 1;
                string szStored = "";

                if (Preferences.Default.ContainsKey("Division"))
                {
                    szStored = Preferences.Default.Get("Division","");
                }

                foreach (string[] divisionRow in szDivisionRows)
                {
                    cbDivisions.Items.Add(divisionRow[0]);
                    if (szStored == divisionRow[0] && m_dirn == "Out")
                    {
                        cbDivisions.SelectedIndex = idx;
                    }
                    idx++;
                }
            }
            return true;
        }


        //Commands for buttons.
        private void Back_Tapped(object sender, EventArgs e)
        {
            // The page is popped before the home page is told the clocking was cancelled.
            Navigation.PopAsync();
            m_hm.Cancelled();
        }

        private void OK_Tapped(object sender, EventArgs e)
        {

            // Index 0 is the placeholder, and -1 means nothing is selected, so both are rejected.
            if (cbClients.SelectedIndex <= 0)
            {
                DisplayAlert("Site", "Please select a site or cancel clocking", "Close");
                return;
            }

            if (cbDivisions.SelectedIndex <= 0 && bShowDivisions)
            {
                DisplayAlert("Site", "Please select a division or cancel clocking", "Close");
                return;
            }

            // The division is sent as its DOC_ID, then its description. Without divisions, empty
            // strings fill both slots.
            if (bShowDivisions)
            {
                // Example: picker index 2 reads szFilteredSites[1], the second real site after the
                // placeholder.
                m_hm.Clock(m_dirn, szFilteredSites[cbClients.SelectedIndex - 1].OnlineID, szFilteredSites[cbClients.SelectedIndex - 1].site, szDivisionRows[cbDivisions.SelectedIndex - 1][1], szDivisionRows[cbDivisions.SelectedIndex - 1][0]);
            }
            else
            {
                m_hm.Clock(m_dirn, szFilteredSites[cbClients.SelectedIndex - 1].OnlineID, szFilteredSites[cbClients.SelectedIndex - 1].site, "", "");
            }
            Navigation.PopAsync();
        }

        /// <summary>
        /// Forces a fresh fetch of sites and divisions that ignores the cached lists. The handlers
        /// then overwrite the stored Preferences.
        /// </summary>
        private void btnSites_Clicked(object sender, EventArgs e)
        {
            string szSQL = "select a2.InternalAreasDescription + ' - ' + a1.CAREROOMSNAME as name, a2.InternalAreasSensor, a1.DOC_ID from TEMPLATE_1005 as a1, TEMPLATE_40030 as a2 where a1.CAREROOMSFORMERRESIDENT=0 and a1.DOC_ID>0 and a1.DOC_ID=a2.InternalAreasRefID order by name";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1005&szSQL=" + App.Encrypt(szSQL), false, HandleFilter, HandleFail,true);
            szSQL = "select DivisionDescription, DOC_ID from TEMPLATE_60157 order by DivisionDescription";
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60157&szSQL=" + App.Encrypt(szSQL), false, HandleDivisions, HandleFail, true);
        }
    }
}
