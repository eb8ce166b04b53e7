using LocationConfirm;
using System;
using System.Collections;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace brariTia_v3.Utilities
{
    /// <summary>
    /// The app's settings, its calls to the company's server and the store of clockings that could not be sent.
    /// </summary>
    public class MobileProcs
    {
        static readonly HttpClient m_http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        public string m_szServer = Load("Server", "");
        public string m_szName = Load("Name", "sytaVan Ltd");
        public string m_szColour = Load("Colour", "#22B14C");
        public string m_szTextColour = Load("TextColour", "#FFFFFF");
        public string m_szUnit = Load("Unit", "");
        public string m_szID = Load("ID", "");

        /// <summary>
        /// Preferences first, then what the older app saved under the same key, then the default.
        /// </summary>
        static string Load(string szKey, string szDefault)
        {
            if (Preferences.Default.ContainsKey(szKey))
                return Preferences.Default.Get(szKey, szDefault);
            return LegacyApplication.Current.Properties.TryGetValue(szKey, out object? oValue) ? oValue?.ToString() ?? szDefault : szDefault;
        }

        public void SaveSettings()
        {
            Preferences.Default.Set("Server", m_szServer);
            Preferences.Default.Set("Name", m_szName);
            Preferences.Default.Set("Colour", m_szColour);
            Preferences.Default.Set("TextColour", m_szTextColour);
            Preferences.Default.Set("Unit", m_szUnit);
            Preferences.Default.Set("ID", m_szID);
        }

        /// <summary>
        /// Rows end with ";;;" and their fields are split by ":::".
        /// </summary>
        public string[][] getReturnedRows(string szIn)
        {
            return szIn.Split(";;;", StringSplitOptions.RemoveEmptyEntries).Select(szRow => szRow.Split(":::")).ToArray();
        }

        public int Int32Parse(string szIn)
        {
            return int.TryParse(szIn, out int nValue) ? nValue : 0;
        }

        public void SaveFailData()
        {
            string szTmp = "";
            foreach (FailData fd in App.fds)
                szTmp += fd.function + ":::" + fd.error + ";;;";
            Preferences.Default.Set("FailData", szTmp);
        }

        public void LoadFailData()
        {
            App.fds = new ArrayList(getReturnedRows(Preferences.Default.Get("FailData", "")).Select(row => new FailData { function = row[0], error = row[1] }).ToArray());
        }

        /// <summary>
        /// GETs m_szServer/szFunction (bPost is false: every call is a GET). The handlers run on the calling (main) thread, as the awaits come back to it.
        /// A failed call is tried three times a second apart when bRetry is set, then handed to onFail.
        /// </summary>
        public async void CallServerFunctionRetry(string szFunction, bool bPost, Func<string, bool> onSuccess, Func<FailData, bool> onFail, bool bRetry)
        {
            string szError = "";
            string? szBody = null;
            for (int nTry = 1; ; nTry++)
            {
                try
                {
                    HttpResponseMessage response = await m_http.GetAsync(m_szServer + "/" + szFunction);
                    if (response.IsSuccessStatusCode)
                    {
                        szBody = await response.Content.ReadAsStringAsync();
                        break;
                    }
                    szError = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is InvalidOperationException)
                {
                    szError = ex.Message;
                }
                if (!bRetry || nTry == 3)
                    break;
                await Task.Delay(1000);
            }
            if (szBody != null)
                onSuccess(szBody);
            else
                onFail(new FailData { function = szFunction, error = szError });
        }
    }
}
