using SyreLix;

namespace SyreLixExample
{
    /// <summary>
    /// The update list of this example: an XML file that names each application with its newest
    /// version and the address to download it from.
    /// </summary>
    public class ExampleUpdates : Updates
    {
        private readonly string mListFile;

        public ExampleUpdates()
        {
        }

        public ExampleUpdates(string listFile)
        {
            mListFile = listFile;
        }

        protected override bool AssignValues(bool forceSetValues)
        {
            return false;
        }

        protected override int VersionOfConfigurationClass
        {
            get { return 1; }
        }

        protected override string ConfigurationFileFullPath
        {
            get { return mListFile; }
        }

        protected override string ApplicationName
        {
            get { return "SyreLixExample"; }
        }
    }
}
