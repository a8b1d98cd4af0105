/*
 * Describes one application in an XML update list: its name as an attribute and its version and
 * URL as elements. These are exposed again through read-only properties that the serializer
 * ignores. ApplicationList is the list type used to serialize these entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace SyreLix
{
    [ComVisible(false)]
    public class Applications
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlIgnore]
        public string Name
        {
            get { return name; }
        }

        [XmlElement]
        public string version { get; set; }

        [XmlIgnore]
        public string Version
        {
            get { return version; }
        }

        [XmlElement]
        public string url { get; set; }

        [XmlIgnore]
        public string Url
        {
            get { return url; }
        }

        public Applications()
        {

        }
    }

    [ComVisible(false)]
    public class ApplicationList : List<Applications>
    {
        public ApplicationList() { }
    }
}
