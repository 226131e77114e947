/*
 * Sends form-encoded HTTP POST requests and reads update details from an XML feed. For
 * WebPostRequest, the constructor creates the request, Add queues fields, and GetResponse must
 * come last to write the body and read the reply. WebUpdate keeps the version, url and require
 * values found after a chosen element in static fields. Every instance shares those fields, so the
 * values outlive any one object.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Collections;
using System.Web;
using System.Xml;
 
namespace Utility
{
	namespace WebPostRequest
	{
		class WebPostRequest
		{
			WebRequest theRequest;
			HttpWebResponse theResponse;
			ArrayList theQueryData;

			public WebPostRequest(string url)
			{
				theRequest = WebRequest.Create(url);
				theRequest.Method = "POST";
				theQueryData = new ArrayList();
			}

			public void Add(string key, string value)
			{
				// Only the value is URL-encoded, not the key; Add("name", "a b") queues name=a+b.
				theQueryData.Add(string.Format("{0}={1}", key, HttpUtility.UrlEncode(value)));
			}

			public string GetResponse()
			{
				try
				{
					// Set the encoding type
					theRequest.ContentType = "application/x-www-form-urlencoded";

					// Build a string containing all the parameters
					string Parameters = String.Join("&", (string[])theQueryData.ToArray(typeof(string)));
					// With name=a+b and x=1 queued, the body is name=a+b&x=1, so ContentLength is
					// 12.
					theRequest.ContentLength = Parameters.Length;

					// We write the parameters into the request
					StreamWriter sw = new StreamWriter(theRequest.GetRequestStream());
					sw.Write(Parameters);
					// Closing the writer closes the request stream, which has to happen before the
					// request is sent.
					sw.Close();

					// Execute the query
					theResponse = (HttpWebResponse)theRequest.GetResponse();
					StreamReader sr = new StreamReader(theResponse.GetResponseStream());
					// Returns the whole reply body.
					return sr.ReadToEnd();
				}
				catch
				{
					// Any failure gives null, including an HTTP error status, which makes
					// GetResponse throw a WebException.
					return null;
				}
			}
		}
 
			/// <summary>
			/// The backing fields are static, so every WebUpdate instance reads and writes the same
			/// values.
			/// </summary>
			class WebUpdate
			{
		        static private string elementNode = "";
		        static private Version newVersion = null;
		        static private string url = "";
		        static private string xmlURL = "http://" + EvreTor.Global.AVBOXCONTROLS_DOMAIN + "/updates/updates.xml";
		        static private bool require = false;
				
		        public string ElementNode
		        {
		            get
		            {
		                return elementNode;
		            }
		            set
		            {
		                elementNode = value;
		            }
		        }
				
		        public Version NewVersion
		        {
		            get
		            {
		                return newVersion;
		            }
		            set
		            {
		                newVersion = value;
		            }
		        }
				
		        public string URL
		        {
		            get
		            {
		                return url;
		            }
		            set
		            {
		                url = value;
		            }
		        }
				
		        public bool Require
		        {
		            get
		            {
		                return require;
		            }
		            set
		            {
		                require = value;
		            }
		        }
				
		        public string XMLURL
		        {
		            get
		            {
		                return xmlURL;
		            }
		            set
		            {
		                xmlURL = value;
		            }
		        }
				
		        /// <summary>
		        /// Opens xmlURL and skips to the first element named ElementNode. It then reads
		        /// every later node to the end of the document, storing the text found under
		        /// version, url and require elements. Reading goes on past the chosen element, so a
		        /// later element with one of those names overwrites an earlier value.
		        /// </summary>
		        public void GetWebUpdateInfo()
		        {
		            XmlTextReader reader = null;
		            try
		            {
		                reader = new XmlTextReader(xmlURL);
		                reader.DtdProcessing = DtdProcessing.Prohibit;
		                reader.MoveToContent();
						
		                string elementName = "";
						
		                // ReadToFollowing leaves the reader at end of file when no such element
		                // exists, which ends this loop with nothing read.
		                while ((reader.NodeType == XmlNodeType.Element) && (reader.Name != elementNode && reader.Name != null))
		                {
		                    reader.ReadToFollowing(elementNode);
		                }
						
		                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == elementNode))
		                {
		                    while (reader.Read())
		                    {
		                        if (reader.NodeType == XmlNodeType.Element)
		                        {
		                            elementName = reader.Name;
		                        }
		                        else
		                        {
		                            if ((reader.NodeType == XmlNodeType.Text) && (reader.HasValue))
		                            {
		                                switch (elementName)
		                                {
		                                case "version":
		                                    // Text that Version cannot parse throws; the empty
		                                    // catch stops reading, and the fields keep whatever
		                                    // they already held.
		                                    newVersion = new Version(reader.Value);
		                                    break;
		                                case "url":
		                                    url = reader.Value;
		                                    break;
		                                case "require":
		                                    // Only the exact lowercase text true sets Require;
		                                    // True or 1 clear it.
		                                    require = (reader.Value == "true" ? true : false);
		                                    break;
		                                }
		                            }
		                        }
		                    }
		                }
		            }
		            catch (Exception)
		            {

		            }
		            finally
		            {
		                if (reader != null)
		                    reader.Close();
		            }
		        }
		    }
	} //end namespace WebPostRequest
}  //end namespace Utility
