/*
 * Runs Updates.CheckForUpdates against XML lists written to a fresh temporary file for each test.
 * TestUpdates fixes the application name and a configuration class version of 1. It reads its file
 * path from a static field, which each test's constructor sets before any check. WriteList puts a
 * ConfigurationVersion on the root, and Application adds one entry whose url ends in its version.
 */
using System;
using System.IO;
using Xunit;

namespace SyreLix.Tests
{
    /// <summary>
    /// An update list as a caller would keep one: this assembly's version is 1.0.0.0.
    /// </summary>
    public class TestUpdates : Updates
    {
        /// <summary>
        /// Static so that the ConfigurationFileFullPath override, running on a new TestUpdates
        /// instance, sees the path set by the UpdatesTests constructor.
        /// </summary>
        public static string FileName;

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
            get { return FileName; }
        }

        protected override string ApplicationName
        {
            get { return "SyreLix.Tests"; }
        }
    }

    public class UpdatesTests : IDisposable
    {
        /// <summary>
        /// Each test object gets a random file name, so a file left by one test cannot feed
        /// another.
        /// </summary>
        private readonly string mFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");

        public UpdatesTests()
        {
            TestUpdates.FileName = mFileName;
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file was never written, as in the missing-file
            // test.
            File.Delete(mFileName);
        }

        private void WriteList(int configurationVersion, params string[] applications)
        {
            File.WriteAllText(mFileName, "<TestUpdates ConfigurationVersion=\"" + configurationVersion + "\">"
                + string.Concat(applications) + "</TestUpdates>");
        }

        private static string Application(string name, string version)
        {
            return "<Application name=\"" + name + "\"><version>" + version + "</version><url>http://localhost/" + version + "</url></Application>";
        }

        private static bool Check(out Version version, out string url)
        {
            return new TestUpdates().CheckForUpdates(typeof(TestUpdates), out version, out url);
        }

        [Fact]
        public void FindsANewerVersion()
        {
            // The entry named Other is skipped even though its 9.0 is higher; only the entry
            // matching ApplicationName counts.
            WriteList(1, Application("Other", "9.0"), Application("SyreLix.Tests", "1.2.3.4"));

            Assert.True(Check(out Version version, out string url));
            Assert.Equal(new Version(1, 2, 3, 4), version);
            Assert.Equal("http://localhost/1.2.3.4", url);
        }

        [Fact]
        public void TheRunningVersionIsNoUpdate()
        {
            WriteList(1, Application("SyreLix.Tests", "1.0.0.0"));
            Assert.False(Check(out Version version, out string url));
        }

        [Fact]
        public void AMissingFileIsNoUpdate()
        {
            // No list was written, so the check fails and leaves version null.
            Assert.False(Check(out Version version, out string url));
            Assert.Null(version);
        }

        [Fact]
        public void AFileOfANewerConfigurationVersionIsRejected()
        {
            // Root version 2 exceeds VersionOfConfigurationClass 1, so the check fails and no
            // version comes back, even though 2.0 is newer.
            WriteList(2, Application("SyreLix.Tests", "2.0"));
            Assert.False(Check(out Version version, out string url));
            Assert.Null(version);
        }
    }
}
