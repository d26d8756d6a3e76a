/*
 * Shared static settings and helpers for the Graph calls. Path templates are filled by
 * string.Format and appended to SHAREPOINTSITEAPI. Logger appends lines to a log file. Utils gives
 * JSON settings that ignore nulls and unknown members, plus a RestSharp deserializer that uses
 * them. QueueItem and ClientContextStatic hold the state of a walk over folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Deserializers;

namespace WindowsFormsApplication1
{
    public class Globals
    {
        // The Microsoft Graph root that every call goes to; point it elsewhere to use another server.
        public static string SHAREPOINTSITEAPI = "https://graph.microsoft.com/v1.0";

        public static string SHAREPOINTSITEAPILIST = "/sites/{0}/lists";
        // Holds "?", so that the next page's $skiptoken can be appended with "&".
        public static string SHAREPOINTSITEAPILISTITEMS = "/sites/{0}/lists/{1}/items?expand=fields";
        public static string SHAREPOINTSITEAPIDRIVES = "/sites/{0}/drives";
        public static string SHAREPOINTSITEAPIDRIVESROOTCHILDREN = "/sites/{0}/drives/{1}/root/children";
        /// <summary>
        /// The placeholders are out of order: {0} is the site, {2} the drive and {1} the item.
        /// Format with site s, item i and drive d, in that order, to get
        /// /sites/s/drives/d/items/i/children.
        /// </summary>
        public static string SHAREPOINTSITEAPIDRIVESROOTITEM = "/sites/{0}/drives/{2}/items/{1}/children";
        public static string SHAREPOINTSITEAPIDRIVESROOTDETAIL = "/sites/{0}/drives/{1}/root";
        /// <summary>
        /// Takes its arguments in the same order as the template above: site, item, drive.
        /// </summary>
        public static string isCheckOutURL = "/sites/{0}/drives/{2}/items/{1}";
        // A folder is created by a POST to the children of its parent.
        public static string CreateFolderRoot = SHAREPOINTSITEAPIDRIVESROOTCHILDREN;
        public static string CreateFolder = SHAREPOINTSITEAPIDRIVESROOTITEM;
        /// <summary>
        /// {1} is a drive path with its leading slash: /Upload/a.txt gives
        /// /sites/S/drives/D/root:/Upload/a.txt.
        /// </summary>
        public static string GetItem = "/sites/{0}/drives/{2}/root:{1}";

        // The XML file that getDriveChildren writes the drive's folder tree to.
        public static string filename = "folders.xml";
    }

    public class Logger
    {
        /// <summary>
        /// A relative name, so the log lands in the process's working directory.
        /// </summary>
        public static string logFile = "SharePointOperstions.log";

        public static void WriteStringLog(string text)
        {
            // Each line starts with the local time in sortable "s" form; AppendAllText creates the
            // file if it is missing and closes it after each call.
            File.AppendAllText(logFile, DateTime.Now.ToString("s") + " " + text + Environment.NewLine);
        }

        public static void ErrorRoutine(Exception e)
        {
            WriteStringLog("Error: " + e);
        }
    }

    public class Utils
    {
        public class SharePointJsonDeserializer : IDeserializer
        {
            /// <summary>
            /// Required by IDeserializer; Deserialize does not read them.
            /// </summary>
            public string RootElement { get; set; }
            public string Namespace { get; set; }
            public string DateFormat { get; set; }

            public T Deserialize<T>(IRestResponse response)
            {
                // Nulls and unknown members are skipped, so a partial answer fills what matches
                // and leaves the rest at default values.
                return JsonConvert.DeserializeObject<T>(response.Content, getJsonSettings());
            }
        }

        public static Stream GenerateStreamFromString(string s)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(s));
        }

        public static string ToJsonString(object o)
        {
            return JsonConvert.SerializeObject(o);
        }

        public static JsonSerializerSettings getJsonSettings()
        {
            return new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };
        }

        public static void downladFileFromURL(string url, string path)
        {
            using (var client = new WebClient())
            {
                // DownloadFile overwrites any file at path and throws a WebException on an HTTP
                // error status.
                client.DownloadFile(url, path);
            }
        }

        public static void WriteTextAsync(string text, string path)
        {
            // A null text writes an empty file.
            File.WriteAllText(path, text ?? "");
        }
    }

    public class QueueItem
    {
        public string id;
        public bool visited;
        public string name;
        public Beans.Child child;
        public bool isInitial;
        public bool writeEnd;

        public QueueItem(string id, bool visited, string name, Beans.Child child, bool isInitial, bool writeEnd)
        {
            this.id = id;
            this.visited = visited;
            this.name = name;
            this.child = child;
            this.isInitial = isInitial;
            this.writeEnd = writeEnd;
        }
    }

    public class ClientContextStatic
    {
        /// <summary>
        /// Static, so its entries persist across calls for the life of the process. Keys compare by
        /// parent id through ParentReferenceDetails.Equals.
        /// </summary>
        public static Dictionary<Beans.ParentReferenceDetails, List<Beans.Child>> folders = new Dictionary<Beans.ParentReferenceDetails, List<Beans.Child>>();
    }
}
