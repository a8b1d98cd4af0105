/*
 * Abstract base for an XML update manifest. XmlReadConfiguration deserializes the manifest, or
 * creates a default instance when the file may be absent. It then rejects files newer than the
 * class version, lets the subclass assign values, and rewrites the file if asked. CheckForUpdates
 * reads the manifest at the subclass's path and compares the matching application's version with
 * the running assembly's version.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Net;
using System.Xml.Linq;

namespace SyreLix
{
    [XmlRoot]
    public abstract class Updates
    {
        /// <summary>
        /// Receives true when a fresh default instance was created instead of loaded; returning
        /// true makes XmlReadConfiguration write the file back.
        /// </summary>
        protected abstract bool AssignValues(bool forceSetValues);
        protected abstract int VersionOfConfigurationClass { get; }
        protected abstract string ConfigurationFileFullPath { get; }
        protected abstract string ApplicationName { get; }

        [XmlElement]
        public ApplicationList Application { get; set; }

        [XmlIgnore]
        public string ConfigurationFile { get; set; }

        [XmlAttribute]
        public int ConfigurationVersion { get; set; }

        protected Updates()
        {
        }

        /// <summary>
        /// Serializes the whole object to ConfigurationFile using its runtime type, so subclass
        /// members are written too; any failure is only traced, and the writer is closed in
        /// finally.
        /// </summary>
        public void XmlWriteConfiguration()
        {
            //	Serialize selected informtion to settings file

            TextWriter tw = null;

            var xmlri = new XmlReflectionImporter();
            var xmltm = xmlri.ImportTypeMapping(GetType());

            //	Serialize rest of setting information.
            try
            {
                var xmls = new XmlSerializer(xmltm);
                tw = new StreamWriter(ConfigurationFile);
                xmls.Serialize(tw, this);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception attempting to write XML configuration:" + Environment.NewLine + ex.Message);
            }
            finally
            {
                if (tw != null)
                {
                    tw.Close();
                }
            }
        }

        /// <summary>
        /// Returns an instance of configurationType, which must derive from Updates because the
        /// result is cast to it.
        /// </summary>
        protected static object XmlReadConfiguration(Type configurationType, string configurationFile, bool fileMustExist)
        {
            XDocument xDocument = null;

            object obj = null;
            var initializeConfiguration = false;
            var exceptionMessage = string.Empty;

            try
            {
                var xmlri = new XmlReflectionImporter();
                var xmltm = xmlri.ImportTypeMapping(configurationType);
                var xmls = new XmlSerializer(xmltm);
                xDocument = XDocument.Load(configurationFile);
                obj = xmls.Deserialize(xDocument.CreateReader());
            }
            catch (DirectoryNotFoundException ex)
            {
                Trace.WriteLine("Configuration directory not found!\n" + ex);

                // Removes the file name from the path to get the folder, for example
                // "C:\cfg\app.xml" becomes "C:\cfg\". The folder is created, but obj stays null.
                var configDirectory = configurationFile.Replace(Path.GetFileName(configurationFile), string.Empty);
                if (!Directory.Exists(configDirectory))
                {
                    Directory.CreateDirectory(configDirectory);
                }
            }
            catch (FileNotFoundException ex)
            {
                Trace.WriteLine("Configuration file not found!" + ex);
            }
            catch (Exception ex)
            {
                // Only errors other than a missing file or folder keep a message, which is added
                // to the exception thrown when the file must exist.
                exceptionMessage = ex.Message + "\n" + ex.InnerException;
                Trace.WriteLine(ex.Message);
            }


            if (obj == null)
            {
                if (fileMustExist)
                {
                    throw new Exception("There was a problem processing the configuration file '" + configurationFile + "'.\n" + exceptionMessage);
                }
                else
                {
                    // This needs a public parameterless constructor on configurationType and marks
                    // the instance as freshly initialized for AssignValues.
                    obj = Activator.CreateInstance(configurationType);
                    initializeConfiguration = true;
                }
            }

            var updates = (Updates)obj;
            updates.ConfigurationFile = configurationFile;

            // With a class version of 2, a file marked 3 is rejected and a file marked 1 is
            // accepted.
            if (updates.VersionOfConfigurationClass < updates.ConfigurationVersion)
            {
                throw new FileFormatException(new Uri(configurationFile), "Configuration file version (" + updates.ConfigurationVersion.ToString() + ") does not match this version of the application (" + updates.VersionOfConfigurationClass.ToString() + ")");
            }

            if (updates.AssignValues(initializeConfiguration))
            {
                updates.XmlWriteConfiguration();
            }

            return obj;
        }

        public virtual bool CheckForUpdates(
            Type configurationType,
            out Version newVersion,
            out string downloadUrl)
        {
            newVersion = null;
            downloadUrl = String.Empty;

            // TLS 1.1 and 1.2 are added to the process-wide protocol set, and any protocols
            // already enabled are kept.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 |
                SecurityProtocolType.Tls12;

            try
            {
                // The file must exist here, so a missing or unreadable manifest throws into the
                // catch below and leaves both out values at their defaults.
                Updates updates = (Updates)(XmlReadConfiguration(
                    configurationType,
                    ConfigurationFileFullPath,
                    true /*fileMustExist*/));

                // The first entry whose name matches wins; a null Application list throws into the
                // catch.
                foreach (Applications app in updates.Application)
                {
                    if (app.Name == ApplicationName)
                    {
                        newVersion = new Version(app.Version);
                        downloadUrl = app.Url;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // This needs a parsed version newer than that of the assembly holding the caller's
            // Updates class, and a non-blank URL.
            return (newVersion != null && !string.IsNullOrWhiteSpace(downloadUrl)
                && newVersion > GetType().Assembly.GetName().Version);
        }
    }
}
