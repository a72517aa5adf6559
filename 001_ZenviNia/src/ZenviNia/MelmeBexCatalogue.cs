/*
 * A settings object whose constructor loads a file named after its runtime type, and writes one
 * when loading reports false.
 */
using ZenviNia.Ifc;

namespace ZenviNia
{
    public class MelmeBexCatalogue :appSettings
    {
        public string Location = "";
        internal MelmeBexCatalogue()
        {
            string name = this.GetType().Name;
            if (GetAppSettingsFile(name))
                return;
            SaveAppSettingsFile(name);
        }

    }
}
