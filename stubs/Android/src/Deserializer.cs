// Stand-in for the property store of Xamarin.Forms.Platform.Android (its IDeserializer): Application.Properties
// are kept as a DataContractSerializer dictionary in binary XML in the file PropertyStore.forms of the app's
// isolated storage, read on the first use of Application.Current.Properties and written by SavePropertiesAsync.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal class Deserializer : IDeserializer
    {
        const string PropertyStoreFile = "PropertyStore.forms";

        /// <summary>The stored properties, or null when there is no store file or it cannot be read.</summary>
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            return Task.Run(() =>
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(PropertyStoreFile))
                        return null;
                    using (IsolatedStorageFileStream stream = store.OpenFile(PropertyStoreFile, FileMode.Open, FileAccess.Read))
                    {
                        if (stream.Length == 0)
                            return null;
                        using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
                        {
                            try
                            {
                                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                                return (IDictionary<string, object>)serializer.ReadObject(reader);
                            }
                            catch (Exception ex)
                            {
                                Log.Warning("Xamarin.Forms PropertyStore", "Exception while reading Application properties: " + ex);
                            }
                        }
                    }
                }
                return (IDictionary<string, object>)null;
            });
        }

        /// <summary>Writes the properties to a temporary file, then puts it in place of the store file.</summary>
        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            properties = new Dictionary<string, object>(properties);
            return Task.Run(() =>
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    try
                    {
                        using (IsolatedStorageFileStream stream = store.OpenFile(PropertyStoreFile + ".tmp", FileMode.Create))
                        using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
                        {
                            new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(writer, properties);
                            writer.Flush();
                        }
                        if (store.FileExists(PropertyStoreFile))
                            store.DeleteFile(PropertyStoreFile);
                        store.MoveFile(PropertyStoreFile + ".tmp", PropertyStoreFile);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Xamarin.Forms PropertyStore", "Exception while writing Application properties: " + ex);
                    }
                }
            });
        }
    }
}
