/*
 * Reads update details from an XML file at XMLURL. It finds the first element named ElementNode
 * and copies the text of the version, url and require elements after it into NewVersion, URL and
 * Require. All backing fields are static, so every instance sees the same values. Any read or
 * parse error is swallowed, which leaves whatever was already read.
 */
using System;
using System.Xml;

namespace Utility.WebPostRequest {
    class WebUpdate {
        public string ElementNode {
            get { return elementNode; }
            set {	elementNode = value;  }
        }

        public Version NewVersion {
            get { return newVersion;}
            set { newVersion = value;}
        }

        public string URL {
            get { return url;}
            set {url = value;}
        }

        public bool Require {
            get { return require;}
            set { require = value;}
        }

        public string XMLURL {
            get { return xmlURL;}
            set { xmlURL = value;}
        }

        private static string elementNode = "";
        private static Version newVersion = null;
        private static string url = "";
        private static string xmlURL = "http://" + Global.RENMEVIO_DOMAIN +"/updates/updates.xml";

        public void GetWebUpdateInfo() {
            XmlTextReader xmlReader = null;

            try {
                xmlReader = new XmlTextReader(xmlURL);
                xmlReader.DtdProcessing = DtdProcessing.Ignore;
                xmlReader.MoveToContent();
                string elementName = "";

                // Read plus MoveToContent steps into children, so this walks down until it reaches
                // an element named ElementNode or a non-element node such as text.
                while ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name != elementNode) && (xmlReader.Name != null)) {
                    xmlReader.Read();
                    xmlReader.MoveToContent();
                }
                    

                if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == elementNode)) {
                    // Reading runs to the end of the document, not just to the end of this
                    // element. Text is matched by the most recently opened element name, so a
                    // later version, url or require anywhere after it overwrites earlier values.
                    while (xmlReader.Read()) {
                        if (xmlReader.NodeType == XmlNodeType.Element) {
                            elementName = xmlReader.Name;
                        } else {
                            if ((xmlReader.NodeType == XmlNodeType.Text) && (xmlReader.HasValue)) {
                                switch(elementName) {
                                    case "version":
                                        newVersion = new Version(xmlReader.Value);
                                        break;
                                    case "url":
                                        url = xmlReader.Value;
                                        break;
                                    case "require":
                                        // Case-sensitive: only the exact text true sets it.
                                        require = xmlReader.Value == "true";
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) {
            } finally {
                if (xmlReader != null){
					xmlReader.Close();
				}
            }
        }

        private static bool require = false;
    }
}
