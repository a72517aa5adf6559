/*
 * Loads its settings from a file named after the runtime type's name, and saves a new file holding
 * the defaults when loading reports false.
 */
namespace ZenviNia
{
    public class MelmeBexCatalogue : appSettings
    {
        public string Location = "";

        internal MelmeBexCatalogue() : base()
        {
            string strFile = GetType().Name;
            if (GetAppSettingsFile(strFile))
                return;
            SaveAppSettingsFile(strFile);
        }
    }
}
