/*
 * Sends the program's requests to the configured server. A relative path is appended to the
 * webSite setting, the JSON text is posted as a form-encoded body with the stored Token in a
 * header, and the reply is parsed into a JObject. The bal classes all go through PostJsonData and
 * check the reply's flag themselves.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net;


namespace 电子秤
{
   public class Http
    {
       private static String _webSite = "";
       public static String webSite
        {
            get{
                // Cached once non-empty; a missing setting formats as "" and is read again on the
                // next access. A value cached this way ignores later SetConfig or Clear calls for
                // the rest of the process.
                if(_webSite == "")
                  _webSite = string.Format("{0}",Config.GetConfig("webSite"));
                return _webSite;
            }
        }
          
    

        /// <summary>
        /// post调用
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static JObject PostJsonData(string url, string data)
        {
            // Joined with no separator, so webSite must end with whatever separator the relative
            // paths need.
            string retjson =  PostUrl(webSite+url   , data);
            // An empty reply deserializes to null, and callers then throw on result["flag"]; a
            // reply that is a JSON array throws InvalidCastException here.
            return (JObject)JsonConvert.DeserializeObject(retjson);
        }


        public static string PostUrl(string url, string postData)
        {
            // Swaps the ASCII percent sign for the full-width one so that form-urlencoded decoding
            // on the server doesn't read it as the start of an escape.
            string postDataStr = postData.Replace("%", "％");

            byte[] byteArray = Encoding.UTF8.GetBytes(postDataStr);
            var request = WebRequest.Create(url) as HttpWebRequest;
            // A fresh container per call means no cookies carry between requests; identity travels
            // only in the Token header.
            request.CookieContainer = new CookieContainer();
            request.AllowAutoRedirect = true;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = byteArray.Length;

            // Read on every call, so a token saved by SetConfig takes effect on the next request.
            request.Headers["Token"] =string.Format("{0}",Config.GetConfig("Token"));
            Stream dataStream = request.GetRequestStream();

            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            // GetResponse throws WebException on error status codes, so HTTP failures reach
            // callers as exceptions, not as a flag.
            var response = request.GetResponse() as HttpWebResponse;
             
            Stream s = response.GetResponseStream();
            StreamReader sRead = new StreamReader(s, System.Text.Encoding.UTF8);
            String postContent = sRead.ReadToEnd();
            sRead.Close();
            response.Close();
            return postContent;
        }
    }
}
