/*
 * Looks up a menu string by element name within the language block of media/languages.xml whose
 * language attribute equals LanguageID, reopening and scanning the file on every call.
 */
using System;
using System.Xml;

namespace IxviRix
{
    //Class that load text for the menus
    public class TextLoader
    {
        private string languageID;

        public string LanguageID
        {
            get { return languageID; }
            set { languageID = value; }
        }

        public string GetText(string textID)
        {
            using XmlTextReader reader = new XmlTextReader("media/languages.xml");
            // A null resolver stops the reader from fetching external resources, such as DTDs,
            // that the file references.
            reader.XmlResolver = null;
            XmlDocument XmlDoc = new XmlDocument(); //Create an XML document object 
            XmlNode xml; //Create a node 
            String textFound = "";
            xml = XmlDoc.ReadNode(reader); //Read the contents into the node 
            foreach (XmlNode root in xml.ChildNodes)
            {
                // The first matching element's inner text is returned at once; if nothing matches,
                // the placeholder text below is returned.
                if (root.Attributes != null && root.Attributes["language"].Value == languageID)
                {
                    foreach (XmlNode text in root.ChildNodes)
                    {
                        if (text.Name == textID)
                        {
                            textFound = text.InnerText;
                            return textFound;
                        }
                    }
                }
            }

            return "*** TEXT NOT FOUND ***";
        }
    }
}
