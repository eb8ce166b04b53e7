using Microsoft.Maui.Essentials.Implementation;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace LocationConfirm;

/// <summary>
/// Compatibility replacement for a no-longer existing Xamarin.Forms.Application.
/// </summary>
/// <remarks>
/// <para>
/// Use this class like a Xamarin.Forms.Application and access preferences using <see cref="Properties" /> property.
/// </para>
/// </remarks>
public class LegacyApplication
{
    /// <summary>
    /// Reads the properties file saved by the older app.
    /// </summary>
    private readonly PropertiesDeserializer deserializer;

    /// <summary>
    /// Null until Properties is first read, then kept for every later read.
    /// </summary>
    private Task<IDictionary<string, object>>? propertiesTask;

    private static LegacyApplication? current;

    /// <summary>
    /// Gets the instance of the LegacyApplication.
    /// </summary>
    /// <value>The current.</value>
    public static LegacyApplication Current
    {
        get
        {
            // The instance is made on first access, and later reads return that same object.
            if (current == null)
            {
                current = new LegacyApplication();
            }
            return current;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LegacyApplication"/> class.
    /// </summary>
    public LegacyApplication()
    {
        deserializer = new PropertiesDeserializer();
    }

    /// <summary>
    /// Gets the properties dictionary.
    /// </summary>
    /// <value>The properties.</value>
    public IDictionary<string, object> Properties
    {
        get
        {
            // Loading starts only once. Later reads reuse the cached task and its dictionary.
            if (propertiesTask == null)
            {
                propertiesTask = GetPropertiesAsync();
            }
            // Blocks the caller until the file has been read.
            return propertiesTask.Result;
        }
    }

    /// <summary>
    /// Handler for Xamarin.Forms.Application.GetPropertiesAsync().
    /// </summary>
    /// <returns>Deserialized properties file or an empty one if missing.</returns>
    private async Task<IDictionary<string, object>> GetPropertiesAsync()
    {
        // deserializer will return null when the properties file does not exist
        var properties = await deserializer.DeserializePropertiesAsync().ConfigureAwait(false) ??
                         new Dictionary<string, object>(4);

        // Never null: if the file is missing, this is an empty dictionary.
        return properties;
    }
}
