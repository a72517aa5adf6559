/*
 * Saves and loads settings objects as JSON files, through an instance save or static helpers for
 * any type T.
 */
using Newtonsoft.Json;
using System.IO;

namespace ZenviNia
{
    public class AppSettings<T> where T : new()
    {
        public void Save(string fileName)
        {
            // Serializes the runtime object, so fields of a derived class are written too, with
            // indentation.
            File.WriteAllText(fileName, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public static void Save(T settings, string fileName)
        {
            // Writes compact JSON, unlike the indented instance overload.
            File.WriteAllText(fileName, JsonConvert.SerializeObject(settings));
        }

        public static T Load(string fileName)
        {
            var settings = new T();
            // A missing file yields a default-constructed T instead of an exception.
            if (File.Exists(fileName))
                settings = JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName));

            return settings;
        }
    }
}
