/*
 * Sends one HTML-form-style POST. The constructor makes the request, Add collects key=value pairs,
 * and GetResponse writes them as the body and returns the reply text, or null on any failure.
 */
using System;
using System.Linq;

using System.IO;
using System.Net;
using System.Collections;
using System.Web;

namespace Utility.WebPostRequest
{
    class WebPostRequest
    {
        WebRequest theRequest;
        HttpWebResponse theResponse;
        ArrayList theQueryData = null;


        public WebPostRequest(string url)
        {
            theRequest = WebRequest.Create(url);
            theRequest.Method = "POST";
            theQueryData = new ArrayList();
        }

        public void Add(string key, string value)
        {
            // Only the value is URL-encoded, so Add("q", "a b&c") stores q=a+b%26c.
            theQueryData.Add(String.Format("{0}={1}", key, HttpUtility.UrlEncode(value)));    
        }


        public string GetResponse()
        {
            try
            {
                theRequest.ContentType = "application/x-www-form-urlencoded";

                String theString = String.Join("&", (String[])theQueryData.ToArray(typeof(String)));

                // ContentType and ContentLength must be set before GetRequestStream. The length
                // counts characters, which matches the byte count for the ASCII that UrlEncode
                // produces.
                theRequest.ContentLength = theString.Length;
                StreamWriter sw = new StreamWriter(theRequest.GetRequestStream());
                sw.Write(theString);
                sw.Close();


                theResponse = (HttpWebResponse)theRequest.GetResponse();

                using (StreamReader sr = new StreamReader(theResponse.GetResponseStream()))
                    return sr.ReadToEnd();
            }
            catch
            {
                return null;
            }
        }
    }
}
