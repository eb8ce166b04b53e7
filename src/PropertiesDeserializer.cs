using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Xml;

namespace Microsoft.Maui.Essentials.Implementation;

/// <summary>
/// Reads the properties that the older app saved: a dictionary written by DataContractSerializer as binary XML.
/// </summary>
public class PropertiesDeserializer
{
    const string PropertyStoreFile = "PropertyStore.forms";

    /// <summary>
    /// Runs off the calling thread, as LegacyApplication blocks on the result.
    /// </summary>
    /// <returns>The saved properties, or null when the older app saved none.</returns>
    public Task<IDictionary<string, object>?> DeserializePropertiesAsync() => Task.Run(() =>
    {
        using IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
        if (!store.FileExists(PropertyStoreFile))
            return null;
        using IsolatedStorageFileStream stream = store.OpenFile(PropertyStoreFile, FileMode.Open, FileAccess.Read);
        using XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max);
        return (IDictionary<string, object>?)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(reader);
    });
}
