namespace LocationConfirm;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using brariTia_v3.Utilities;
using LocationConfirm.Views;

public partial class App : Application
{
    public static MobileProcs mp = null!;
    /// <summary>
    /// Clockings that could not be sent, as FailData, oldest first.
    /// </summary>
    public static ArrayList fds = new ArrayList();
    public static home ip = null!;
    public static string m_szUnique = "";
    public static List<FilteredSite> m_szSites = new List<FilteredSite>();
    public static string m_szDivisions = "";

    /// <summary>
    /// The key that the company's server shares for the values sent in a query.
    /// </summary>
    static readonly byte[] m_Key = Encoding.UTF8.GetBytes("LocationConfirm clocking key 001");

    public App()
    {
        InitializeComponent();
        if (!Preferences.Default.ContainsKey("Unique"))
            Preferences.Default.Set("Unique", Guid.NewGuid().ToString());
        m_szUnique = Preferences.Default.Get("Unique", "");
        mp = new MobileProcs();
        mp.LoadFailData();
    }

    protected override Window CreateWindow(IActivationState? activationState) => new Window(new NavigationPage(new home()));

    /// <summary>
    /// Encodes a value for a query: AES with a new IV, which leads the Base64 text, escaped for a URL.
    /// </summary>
    public static string Encrypt(string szIn)
    {
        using Aes aes = Aes.Create();
        aes.Key = m_Key;
        byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(szIn), aes.IV);
        return Uri.EscapeDataString(Convert.ToBase64String([.. aes.IV, .. cipher]));
    }
}
