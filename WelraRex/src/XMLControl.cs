/*
 * Reads, overwrites and appends text values in an XML config file under the application's home
 * directory. Each call loads the whole file fresh, and the two writers save it back. Any exception
 * is caught and reported only as an empty string or false.
 */
using System.Xml;

namespace WelraRex
{
	public class XMLControl
	{
        private string xmlfile = $"{Appenv.HomeDir}\\config\\FAIS.xml";


        public string ReadConfig(string rootName, string childName)
        {
            try
            {
                string connString = string.Empty;
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlfile);
                if (doc.HasChildNodes)
                {
                    XmlNodeList fatherRootList = doc.DocumentElement.GetElementsByTagName(rootName);
                    // Only the first element with this tag anywhere below the root is searched. If
                    // none exists, this access throws and the catch returns an empty string.
                    for (int i = 0; i < fatherRootList[0].ChildNodes.Count; i++)
                    {
                        if (childName == fatherRootList[0].ChildNodes[i].Name)
                        {
                            connString = fatherRootList[0].ChildNodes[i].InnerText;
                            break;
                        }
                    }
                }
                // A missing child, an empty value and a failed load all give the same empty
                // string.
                return connString;
            }
            catch
            {
                return string.Empty;
            }
        }

        public bool WriteConfig(string rootName, string childName, string data)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlfile);
                if (doc.HasChildNodes)
                {
                    XmlNodeList fatherRootList = doc.DocumentElement.GetElementsByTagName(rootName);
                    for (int i = 0; i < fatherRootList[0].ChildNodes.Count; i++)
                    {
                        if (childName == fatherRootList[0].ChildNodes[i].Name)
                        {
                            fatherRootList[0].ChildNodes[i].InnerText = data;
                            break;
                        }
                    }
                }
                // Saves and returns true even when no child matched, so true does not mean a value
                // changed.
                doc.Save(xmlfile);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool AppendConfig(string rootName, string childName, string data)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlfile);
                if (doc.HasChildNodes)
                {
                    // The name is read as an XPath relative to the root, so only direct children
                    // match, unlike the tag search in the other two methods. A null result makes
                    // AppendChild throw, which returns false.
                    XmlNode root = doc.DocumentElement.SelectSingleNode(rootName);
                    // Always adds a new element, even if one with this name exists. ReadConfig
                    // then returns the earlier one.
                    XmlNode node = doc.CreateNode(XmlNodeType.Element, childName, null);
                    node.InnerText = data;
                    root.AppendChild(node);
                }
                doc.Save(xmlfile);
                return true;
            }
            catch
            {
                return false;
            }
        }


    }
}
