/*
 * Plain data holder for one site's two identifiers and its name, stored as public fields.
 */
using Microsoft.Maui.Controls;

namespace LocationConfirm.Views
{
    public class FilteredSite
    {
        public string ID = "0";
        public string OnlineID = "";
        public string site = "";
    }
}
