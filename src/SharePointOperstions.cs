/*
 * Wraps a REST API for SharePoint sites, drives, lists and drive items: site lookup, folder
 * listings, checkout state, version history, folder creation, uploads, downloads, check-in,
 * checkout and delete. Nearly every call follows one path: a RestRequest is built from a resource
 * path, SharePointContextUser.AddHeaderValus adds headers, the client from Login or Login2
 * executes it, the raw body is logged and Newtonsoft.Json deserializes it into a Beans type.
 * Folder listings are enriched in a fixed order: batched checkout state, then batched version
 * history, then fillJsonCustomPref derives paths from webUrl, and the result is returned as
 * JavaScriptSerializer JSON under the key "folders". Tree walks, both remote and local, use
 * explicit stacks instead of recursion. fillMap gathers items by parent reference in the shared
 * static ClientContextStatic.folders, which getFolderIdFromName later searches. Many methods catch
 * exceptions, log them and fall back to null, "" or false.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.Web;
using RestSharp;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using SharePointPOC.Controllers;
using SharePointOnlineConnector;
using RestSharp.Authenticators;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// All members are static, and the class keeps no fields of its own; the only state it shares
    /// is ClientContextStatic.folders and the Globals values it reads.
    /// </summary>
    public class SharePointOperstions
    {
              
        /// <summary>
        /// Turns a drive-relative URL fragment into a Windows-style path by decoding only "%20" and
        /// swapping forward slashes for backslashes. For example "A%20B/c" becomes "A B\c"; any
        /// other percent escape, such as "%23", is left as it is.
        /// </summary>
        public static string replaceCharacters(string value)
        {
            value = value.Replace("%20", " ").Replace('/','\\');           
              
            return value;
        }
        /// <summary>
        /// Resolves a full site URL to a site id through tokenSiteRoot, fetches that site's record
        /// and attaches the signed-in user's details from getCurrentUser. An empty id, whether from
        /// an error body or a failed lookup, skips the fetch and returns null, and so does any
        /// exception in the fetch or in getCurrentUser.
        /// </summary>
        public static WindowsFormsApplication1.Beans.SiteRoot getSiteDetail(string token, string siteit)
        {
           try{                      
            
            Logger.WriteStringLog("SiteRoot:");
            Logger.WriteStringLog("SiteRoot hostname:" + siteit);
            String siteroot = "";
            // With login false, tokenSiteRoot takes its lookup branch and returns a site id, or ""
            // for an error body or a failure, so the token passed here is never replaced by a new
            // one.
            siteroot = tokenSiteRoot(siteit,false,token);
             
            if (!string.IsNullOrEmpty(siteroot))
            {

                string resourcemeta = "sites/" + siteroot;
                var request = new RestRequest(resourcemeta, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                
                Logger.WriteStringLog("getSiteDetail Request:" + Globals.SHAREPOINTSITEAPI + request.Method + " ");

                var response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getSiteDetail:Response" + response.Content);

                // The body is deserialized into SiteRoot without checking the status code; if the
                // body is empty the result is null, and setting userdetails on it throws into the
                // catch, which returns null.
                WindowsFormsApplication1.Beans.SiteRoot result = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.SiteRoot>(response.Content);
                // getCurrentUser has no catch of its own, so a failed /me call or a missing key
                // there ends in this catch, and the caller gets null rather than a site without
                // user details.
                result.userdetails = getCurrentUser(token);

                return result;
            }
           }catch (Exception e)
           {
               Logger.ErrorRoutine(e);
               Console.Out.WriteLine(e.Message);
           }
            return null;
        }

        /// <summary>
        /// Fetches one site by id and returns only its webUrl. fillJsonCustomPref calls it for
        /// every item it fills, so each item costs this request as well. Returns null on any
        /// exception, including a body that deserializes to null.
        /// </summary>
        public static string getSiteWebUrl(string siteid,string token)
        {
            try
            {
                string resourcemeta = "sites/" + siteid;
                var request = new RestRequest(resourcemeta, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);

                Logger.WriteStringLog("getSiteDetail Request:" + Globals.SHAREPOINTSITEAPI + request.Method + " ");

                var response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getSiteDetail:Response" + response.Content);

                WindowsFormsApplication1.Beans.SiteRoot result = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.SiteRoot>(response.Content);
                return result.webUrl;
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            return null;
        }

         /// <summary>
         /// Fetches the drive record under a site and returns its webUrl through the SiteRoot bean,
         /// of which only webUrl is read. fillJsonCustomPref removes this URL from each item's
         /// webUrl to get the item's path inside the drive. Returns null on failure.
         /// </summary>
         public static string getDriveWebUrl(string siteid, string driveid, string token)
        {
            try
            {
                string resourcemeta = "sites/" + siteid+"/drives/"+driveid;
                var request = new RestRequest(resourcemeta, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);

                Logger.WriteStringLog("getDriveWebUrl Request:" + Globals.SHAREPOINTSITEAPI + request.Method + " ");

                var response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getDriveWebUrl:Response" + response.Content);

                WindowsFormsApplication1.Beans.SiteRoot result = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.SiteRoot>(response.Content);
                return result.webUrl;
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            return null;
        }

        public static string getPathOfAURI(string site)
        {
            try
            {

                Uri uri = new Uri(site);
                string path = uri.LocalPath;

                return path;

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            return "";


        }
               
        /// <summary>
        /// Returns the id of the first child site whose URL path equals one of the given paths, or
        /// null when the array is null or empty or nothing matches. The outer loop runs over the
        /// paths, so list order decides which match wins: if the list came from GetPaths, the
        /// nearest ancestor is tried first.
        /// </summary>
        public static string doesExistinArray(WindowsFormsApplication1.Beans.ChildSitesDetails[] finalArray,IList<string> allIntermediatePath)
        {

            if(finalArray!=null && finalArray.Length >0)
            {

                for (int i = 0; i < allIntermediatePath.Count; i++)
                {
                    for (int j = 0; j < finalArray.Length; j++)
                    {
                        String weburl = finalArray[j].webUrl;
                        String relativepath = SharePointOperstions.getPathOfAURI(weburl);
                        // An exact, case-sensitive string comparison between the URI's LocalPath,
                        // which uses forward slashes, and the list entry as given.
                        if (relativepath.Equals(allIntermediatePath.ElementAt(i)))
                        {
                            Logger.WriteStringLog("tokenSiteRoot:Stopping At " + weburl);
                            return finalArray[j].id;

                        }

                    }
                }


            }

            return null;
        }

                      
        public static string tokenSiteRoot(string site,Boolean login,String token)
        {
            try
            {

                Uri uri = new Uri(site);
                string scheme = uri.Scheme;
                string host = uri.DnsSafeHost;
                string path = uri.LocalPath;
                Logger.WriteStringLog("tokenSiteRoot:Complete Path "+path);
                string baseUrl = scheme+"://"+host;
                if (login)
                {
                    Oauth.CodeGrantOauth code = AuthToken.GetOauthTokens("", baseUrl);

                    return code.AccessToken;
                }

                Logger.WriteStringLog("SiteRoot:");

                // Addresses a site by hostname and server-relative path: the example above gives
                // "/sites/example.host:/sites/team".
                string resourcemeta = string.Format("/sites/{0}:{1}", host, path);
                var request = new RestRequest(resourcemeta, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + resourcemeta + request.Method + " ");
                var response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("response:" + response.Content);

                // A response whose body is an error object is treated as an invalid site, and ""
                // is returned so the caller skips the site lookup.
                if (JObject.Parse(response.Content)["error"] != null)
                {
                    Logger.WriteStringLog("response:Invalid site");
                    return "";
                }
                else
                {
                    // Reached only when the body parsed as a JSON object without an "error"
                    // property. A body that is not a JSON object makes JObject.Parse throw, and
                    // the catch returns "" just as for an error body.
                    Logger.WriteStringLog("response:valid site");
                    WindowsFormsApplication1.Beans.SiteRoot result = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.SiteRoot>(response.Content);

                    return result.id;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            return "";
        }

        /// <summary>
        /// Appends each ancestor directory of strPath to the list, nearest first, by calling
        /// Path.GetDirectoryName and recursing on the parent. On .NET Framework "/a/b/c" gives
        /// "\a\b", then "\a", then "\"; the "\" stop test ends the chain there. A path that ends in
        /// "/" adds nothing at all.
        /// </summary>
        public static void GetPaths(string strPath,IList<string> allIntermediatePath)
        {

            try
            {

                // The three stop cases: no path, a path ending in a forward slash, or the bare
                // backslash root that GetDirectoryName returns for a rooted path.
                if (strPath == null || strPath.EndsWith("/") || strPath.Equals("\\"))
                {

                    return;
                }
                Logger.WriteStringLog("GetPaths:Currently Parsing " + strPath);
                string parent = Path.GetDirectoryName(strPath);
                allIntermediatePath.Add(parent);
                GetPaths(parent, allIntermediatePath);

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// Asks the site's own REST endpoint, not the client from Login, for the login name of the
        /// user who has the file checked out, and only logs and prints the response; nothing is
        /// returned. Failures are logged by the catch.
        /// </summary>
        public static void getUserFileCheckOut(string host, string folderRelativepath,string token)
        {
            try
            {
                string baseUrl = host;

                var client = new RestClient(baseUrl);
                client.AddHandler("application/json", new Utils.SharePointJsonDeserializer());
                client.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(token);

                // The server-relative URL goes between single quotes exactly as given, for example
                // "/sites/team/Docs/a.docx", so it must already be in the form that endpoint
                // expects.
                string resourcemeta = string.Format("/_api/Web/GetFileByServerRelativeUrl('{0}')/CheckedOutByUser/LoginName", folderRelativepath);
                var request = new RestRequest(resourcemeta, Method.GET);
                Logger.WriteStringLog("Request:" + resourcemeta + request.Method + " ");
                request = SharePointContextUser.AddHeaderValus(request, token);
                request.AddHeader("Accept", "*/*");
                request.AddHeader("Authorization", "Bearer " + token);

                var response = client.Execute(request);
                Logger.WriteStringLog("getUserFileCheckOut:Response" + response.Content);
                Console.Out.WriteLine(response);


            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Fetches the site's lists from the address that Globals.SHAREPOINTSITEAPILIST forms with
        /// the site id and logs the body; the deserialized Lists value is not passed on. Exceptions
        /// are logged and swallowed.
        /// </summary>
        public static void getAllLists(string token,string siteid)
        {
            try
            {
                
                string resourcemeta = string.Format(Globals.SHAREPOINTSITEAPILIST, siteid);
                var request = new RestRequest(resourcemeta, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + resourcemeta + request.Method + " ");
                var response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getAllLists:Response" + response.Content);
                WindowsFormsApplication1.Beans.Lists value=Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Lists>(response.Content);

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            
        }

        /// <summary>
        /// Returns the id of the first list whose displayName is exactly "Documents", a
        /// case-sensitive match. updateListIemFMDependant and getListIemFMDependant use this id to
        /// address list items. Returns "" when no list matches, and also when the request or
        /// parsing fails, since a null value array makes the loop throw into the catch.
        /// </summary>
        public static string getDocumentListId(string token, string siteid)
        {
            try
            {
                
                string resourcemeta = string.Format(Globals.SHAREPOINTSITEAPILIST, siteid);
                var request = new RestRequest(resourcemeta, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + resourcemeta + request.Method + " ");
                var response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getDocumentListId:Response" + response.Content);
                WindowsFormsApplication1.Beans.Lists value = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Lists>(response.Content);

                for (int i = 0; i < value.value.Length; i++)
                {

                    if (value.value[i].displayName == "Documents")
                    {
                        return value.value[i].id;
                    }
                }

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            return "";
        }

        /// <summary>
        /// Reads every item of a list page by page and prints each item's LinkFilenameNoMenu field.
        /// All pages are gathered into documentsList before printing, so a failure on any page
        /// means nothing is printed.
        /// </summary>
        public static void getAllDocumentFromAList(string id,string token,string siteid)
        {
            try
            {
                
                List<WindowsFormsApplication1.Beans.ListDetailResponse> documentsList = new List<WindowsFormsApplication1.Beans.ListDetailResponse>();
                string listUrl = string.Format(Globals.SHAREPOINTSITEAPILISTITEMS, siteid,id);
                RestRequest request1 = null;
                string skipToken = "";
                IRestResponse response1 = null;
                string newUrl = listUrl;
                // The loop always sends at least one request. It repeats while the raw body text
                // contains "odata.nextLink", so paging stops at the first page whose body lacks
                // it.
                do
                {
                    newUrl = listUrl;
                    // On the first pass response1 is still null, so the plain list URL is used.
                    // Later passes build the next URL from the previous body.
                    if (response1 != null && response1.Content.Contains("odata.nextLink"))
                    {
                        skipToken = readResponseforNextLink(response1.Content);
                        if (skipToken != null && skipToken != "")
                        {
                            // If the previous body's next link ends in
                            // "...items?x=1&$skiptoken=ABC", skipToken is "$skiptoken=ABC" and the
                            // request goes to listUrl + "&$skiptoken=ABC". Joining with "&" forms
                            // a valid query only when the formatted list URL already has one.
                            newUrl = listUrl + "&" + skipToken;
                        }
                    }
                    request1 = new RestRequest(newUrl, Method.GET);
                    request1 = SharePointContextUser.AddHeaderValus(request1, token);
                    Logger.WriteStringLog("Request:" + newUrl + request1.Method + " ");
                    response1 = SharePointContextUser.Login(token).Execute(request1);
                    Logger.WriteStringLog("getAllDocumentFromAList:Response" + response1.Content);
                    WindowsFormsApplication1.Beans.ListResponse value = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.ListResponse>(response1.Content);
                    // A page whose body has no value array makes AddRange throw
                    // ArgumentNullException, which the catch logs, and nothing is printed.
                    documentsList.AddRange(value.value);

                }
                while (response1.Content.Contains("odata.nextLink"));

                WindowsFormsApplication1.Beans.ListDetailResponse[] res = documentsList.ToArray<WindowsFormsApplication1.Beans.ListDetailResponse>();

                for (int i = 0; i < res.Length; i++)
                {
                   
                    Console.WriteLine("DocumentName" + res[i].fields.LinkFilenameNoMenu);

                }
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
        }

        public static string readResponseforNextLink(string response)
        {

            using (Stream s = Utils.GenerateStreamFromString(response))
            using (StreamReader sr = new StreamReader(s))
            {
                var str = sr.ReadToEnd();
                JObject o = JObject.Parse(str);
                string next_link = o["@odata.nextLink"].ToString();

                int index = next_link.IndexOf("$skiptoken=");
                // IndexOf returns -1 when the marker is absent, and Substring(-1) then throws
                // ArgumentOutOfRangeException. When the marker is present, the result runs from
                // "$skiptoken=" to the end of the link.
                string substring = next_link.Substring(index);

                return substring;

            }

        }

                
                
        /// <summary>
        /// Lists the site's drives and returns the first one whose name matches, serialized with
        /// Utils.ToJsonString. The match ignores case through ToUpper, so "documents" finds a drive
        /// named "Documents". Returns "" when nothing matches and when the request or parsing
        /// fails.
        /// </summary>
        public static string getAllDrives(string token,string siteid,string name)
        {
            
            try
            {
                Logger.WriteStringLog("getAllDrives:" + siteid + " " + name);
                
                string resourcemeta = string.Format(Globals.SHAREPOINTSITEAPIDRIVES, siteid);
                var request = new RestRequest(resourcemeta, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + resourcemeta + request.Method + " ");
                var response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getAllDrives:Response" + response.Content);
                WindowsFormsApplication1.Beans.Drives value = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Drives>(response.Content);
               

                    for (int j = 0; j < value.value.Length; j++)
                    {

                        // ToUpper uses the current culture, so which names count as equal can
                        // depend on the machine's culture settings.
                        if (value.value[j].name.ToUpper()==name.ToUpper())
                        {
                            String result = Utils.ToJsonString(value.value[j]);
                            Logger.WriteStringLog("getAllDrives:" + result);
                            return result;
                            
                        }

                    }
               
                

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            return "";
        }
                
        /// <summary>
        /// Writes an XML outline of the drive's folder tree to the file Globals.filename and fills
        /// ClientContextStatic.folders along the way. The top-level children are fetched here:
        /// folders are pushed onto a stack, and files go straight to fillMap. The stack overload
        /// then walks the folders and writes nested folder elements. The return value is always "",
        /// so the results are the file and the map.
        /// </summary>
        public static string getDriveChildren(string driveid,string siteid,string token)
        {
           
            // XmlWriter.Create runs before the try, so a file that cannot be created throws
            // straight to the caller and no request is sent.
            XmlWriter writer = XmlWriter.Create(Globals.filename);
            writer.WriteStartDocument();
            writer.WriteStartElement("root");
            writer.WriteStartElement("folders");

            try
            {
                string resource = string.Format(Globals.SHAREPOINTSITEAPIDRIVESROOTCHILDREN, siteid,driveid);
                var request = new RestRequest(resource, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + resource + request.Method + " ");

                var response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getDriveChildren:Response" + response.Content);
                WindowsFormsApplication1.Beans.Children value = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Children>(response.Content);
                Stack<QueueItem> queueFodlers = new Stack<QueueItem>();
                for (int i = 0; i < value.value.Length; i++)
                {

                    Console.WriteLine("DocumentItemName" + value.value[i].name);
                    // A non-null folder facet marks a folder; anything else is treated as a file
                    // and only recorded in the map under its parent reference.
                    if (value.value[i].folder != null)
                    {
                        queueFodlers.Push(new QueueItem(value.value[i].id, false, value.value[i].name, value.value[i], true,false));
                        
                    }
                    else
                    {
                        fillMap(value.value[i].parentReference,value.value[i]);

                    }

                }

              getDriveChildren(queueFodlers, writer, token, siteid, driveid);
                

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            // These calls come after the catch, so the document is closed even when the walk
            // fails. WriteEndElement closes "folders", and WriteEndDocument closes any elements
            // still open, including "root" and folder elements left open by a failure.
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();



            return "";
        }
        
         /// <summary>
         /// Returns the drive's top-level items as JSON whose Key is "folders" and whose Value is
         /// the filled array. If anything throws, the catch lets this still return JSON, with Value
         /// null or an array filled only up to the failing item.
         /// </summary>
         public static string getRootChildren(string driveid,string siteid, string token)
        {
            WindowsFormsApplication1.Beans.Child[] listOfChild=null;
            try
            {
                string resource = string.Format(Globals.SHAREPOINTSITEAPIDRIVESROOTCHILDREN, siteid,driveid);
                var request = new RestRequest(resource, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + resource + request.Method + " ");
                var response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getRootChildren:Response" + response.Content);
                // Unlike the other listing calls, this one deserializes with
                // Utils.getJsonSettings.
                WindowsFormsApplication1.Beans.Children result = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Children>(response.Content,Utils.getJsonSettings());
                //get file level checkedout

                result = checkIfFileIsCheckedOutBulkCheckout(result, token, siteid,driveid);
                 
                // This must run after the checkout batch: getUserIDforAVersionBulk matches version
                // ids against the CheckedOutVersion values that the checkout step sets.
                result = getUserIDforAVersionBulk(driveid, siteid, result, token);

                listOfChild = new WindowsFormsApplication1.Beans.Child[result.value.Length];
                for (int i = 0; i < result.value.Length; i++)
                {

                    Console.WriteLine("DocumentItemName" + result.value[i].name);
                    // singleNode is false, so fillJsonCustomPref makes no checkout request of its
                    // own and keeps the isCheckedOut value set by the batch.
                    listOfChild[i]=fillJsonCustomPref(result.value[i],siteid,token,false,driveid);
                       

                }

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            WindowsFormsApplication1.Beans.PassValueChild passvalue = new WindowsFormsApplication1.Beans.PassValueChild();
            passvalue.Key = "folders";
            passvalue.Value = listOfChild;
            string response1 = new JavaScriptSerializer().Serialize(passvalue);
            return response1;
        }
        /// <summary>
        /// Recursively turns an element into a one-entry dictionary from its local name to its
        /// attributes, keyed by local name, with a "_value" entry for content. For example &lt;a
        /// x="1"&gt;&lt;b&gt;t&lt;/b&gt;&lt;/a&gt; gives {a: {x: "1", _value: [{b: {_value:
        /// "t"}}]}}. "_value" holds a lazy sequence of child dictionaries or the element's text; a
        /// self-closing element gets no "_value" at all.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, object> GetXmlData(XElement xml)
        {
            var attr = xml.Attributes()
                          .ToDictionary(d => d.Name.LocalName, d => (object)d.Value);

            // An attribute named "_value", or two attributes with the same local name in different
            // namespaces, makes Add or ToDictionary throw. The child sequence is lazy and is only
            // built when something enumerates it.
            if (xml.HasElements)
                attr.Add("_value", xml.Elements().Select(e => GetXmlData(e)));
            else if (!xml.IsEmpty)
                attr.Add("_value", xml.Value);

            return new Dictionary<String, object> 
                   { { xml.Name.LocalName, attr } };
        }
       

        public static WindowsFormsApplication1.Beans.Child fillJsonCustomPref(WindowsFormsApplication1.Beans.Child json,string siteid,string token,Boolean singleNode,string driveid)
        {

            // A null webUrl becomes "", so the Replace calls below work; a folder then ends with
            // serverRelativeURL "".
            if (json.webUrl == null)
            {
                json.webUrl = "";

            }
            if (json.folder != null)
            {
                String siteurl=getSiteWebUrl(siteid, token);
                String driveurl = getDriveWebUrl(siteid, driveid, token);
                String relativePath = json.webUrl.Replace(driveurl, "");
                relativePath = relativePath.Replace("//", "/");
                // The drive root's webUrl is the drive's own, so its remainder is empty: the root
                // gets serverRelativeURL "" and folderPath "\".
                relativePath = relativePath.Length > 0 ? relativePath.Substring(1, relativePath.Length - 1) : "";
                json.serverRelativeURL = relativePath;
                json.isFile = false;
                // A folder at "A/B" gets folderPath "\A", and a top-level folder "A" gets "\",
                // because GetDirectoryName("A") returns "".
                json.folderPath = "\\"+(relativePath == "" ? "" : replaceCharacters(Path.GetDirectoryName(json.serverRelativeURL)));
                json.contentType = "FOLDER";
                //Get Checkout files
                if(singleNode)
                {
                    // Only the single-item path asks for checkout state here. Any result other
                    // than a Publication with level "checkout" counts as not checked out,
                    // including the empty one returned on errors.
                    WindowsFormsApplication1.Beans.Publication pub=checkIfFileIsCheckedOut(json.id, siteid, token, driveid);
                    if(pub!=null &&  pub.level == "checkout")
                    {
                        json.isCheckedOut = true;
                        json.CheckedOutVersion = pub.versionId;
                    }
                    else
                    {
                        json.isCheckedOut = false;

                    }
                }



            }
            else
            {
                String siteurl=getSiteWebUrl(siteid, token);
                String driveurl = getDriveWebUrl(siteid, driveid, token);
                String relativePath = json.webUrl.Replace(driveurl, "");
                relativePath = relativePath.Replace("//", "/");
                // This branch has no empty check, unlike the folder branch, so a file's remaining
                // path must be at least one character long.
                relativePath = relativePath.Substring(1, relativePath.Length - 1);
                json.serverRelativeURL = relativePath;
                json.isFile = true;
                json.file.filename = replaceCharacters(Path.GetFileName(json.serverRelativeURL));
                // For the example "A%20B/c.docx", GetDirectoryName gives "A%20B",
                // replaceCharacters turns it into "A B", and the result is "\A B". A file at the
                // top of the drive gets "\".
                json.folderPath = "\\"+replaceCharacters(Path.GetDirectoryName(json.serverRelativeURL));
                // The extension comes from the item's name, not from its URL: "report.pdf" gives
                // ".PDF", and a name without an extension gives "".
                json.contentType = Path.GetExtension(json.name).ToUpper();

                if (singleNode)
                {

                    WindowsFormsApplication1.Beans.Publication pub = checkIfFileIsCheckedOut(json.id, siteid, token, driveid);

                    if (pub!=null && pub.level == "checkout")
                    {
                        json.isCheckedOut = true;
                        json.CheckedOutVersion = pub.versionId;
                    }
                    else
                    {
                        json.isCheckedOut = false;

                    }
                }
            }
           
            return json;
        }

        //get the version details of the versionid
        public static WindowsFormsApplication1.Beans.Children getUserIDforAVersionBulk(string driveid, string siteid, WindowsFormsApplication1.Beans.Children c,string token)
       {

          // Runs the batched version lookup, then for each child stores the first listed version
          // as lastVersion. When a version id equals the child's CheckedOutVersion, that version
          // and its lastModifiedBy.user.id are recorded as the checked-out version and the id of
          // the user who holds it. The method has no catch, so a matching version without
          // lastModifiedBy.user throws into the caller's catch.
          c= getVersionHistoryBulkHistory(c, token, driveid, siteid);
          for (int j = 0; c != null && j < c.value.Length; j++)
                    {

                        WindowsFormsApplication1.Beans.Versions versions = c.value[j].versions;
                        for (int i = 0; versions != null && versions.value != null && i < versions.value.Length; i++)
                        {
                            // The first entry is taken as lastVersion, so the service's listing
                            // order decides which version that is.
                            if (i == 0)
                            {
                                c.value[j].lastVersion = versions.value[i];
                            }


                            if (versions.value[i].id == c.value[j].CheckedOutVersion)
                            {
                                //check out version matches
                                c.value[j].checkedOutVersion = versions.value[i];
                                c.value[j].isCheckedOutByUserId = versions.value[i].lastModifiedBy.user.id;

                            }
                        }
                    }

          return c;
       }
        /// <summary>
        /// Finds the version of the item at path whose id equals publishid and returns its
        /// lastModifiedBy as JSON, or "" when there is no such version or no history.
        /// getVersionHistory calls GetItemId, which fills the item in single-node mode, so this
        /// costs several requests before the version list is read.
        /// </summary>
        public static string getUserIDforAVersion(string driveid, string siteid, string path, string token,string publishid)
        {
            Logger.WriteStringLog("getUserIDforAVersion:"+driveid+" "+siteid+" "+path+" "+publishid);
            WindowsFormsApplication1.Beans.Versions c= getVersionHistory(driveid, siteid, path, token);
            for (int i = 0; c!=null && c.value != null && i < c.value.Length; i++)
            {
                if (c.value[i].id==publishid)
                {
                
                
                  return Utils.ToJsonString(c.value[i].lastModifiedBy);
                }
            }

            return "";
        }
        /// <summary>
        /// Lists the children of one item and runs the same enrichment as getRootChildren: the
        /// checkout batch, then the version batch, then fillJsonCustomPref for each child.
        /// getChildrenById, WalkDirectoryTreeCheckout and downloadSimpleFile build on this array.
        /// It returns null if the listing could not be read or anything throws before the array is
        /// created.
        /// </summary>
        public static WindowsFormsApplication1.Beans.Child[] getChildrenByIdImpl(string ItemId,string siteid,string token,string driveid)
        {
            WindowsFormsApplication1.Beans.Child[] childrenArray =null;
            try
            {
                // Globals.SHAREPOINTSITEAPIDRIVESROOTITEM is formatted with site id, item id and
                // drive id in that order; the same order is used in the stack overload of
                // getDriveChildren.
                String resource = string.Format(Globals.SHAREPOINTSITEAPIDRIVESROOTITEM, siteid, ItemId, driveid);
                var request = new RestRequest(resource, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + resource + request.Method + " ");
                var response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getChildrenByIdImpl:Response" + response.Content);
                WindowsFormsApplication1.Beans.Children childrenList = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Children>(response.Content);
                childrenList = checkIfFileIsCheckedOutBulkCheckout(childrenList, token, siteid, driveid);

                childrenList = getUserIDforAVersionBulk(driveid, siteid, childrenList, token);
                // Both batch helpers pass a null input straight back, so an empty or unreadable
                // listing arrives here as null and the method returns null without building an
                // array.
                if (childrenList != null)
                {
                    childrenArray = new WindowsFormsApplication1.Beans.Child[childrenList.value.Length];
                    for (int i = 0; i < childrenList.value.Length; i++)
                    {

                        Console.WriteLine("DocumentItemName" + childrenList.value[i].name);

                        childrenArray[i]=fillJsonCustomPref(childrenList.value[i], siteid, token, false, driveid);
                       
                    }
                
                }

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            return childrenArray;
        }


        /// <summary>
        /// Returns the children of an item in the same "folders" JSON shape as getRootChildren.
        /// When the listing fails, Value is null.
        /// </summary>
        public static string getChildrenById(string ItemId, string siteid, string token,string driveid)
        {
            WindowsFormsApplication1.Beans.Child[] childrenArray = getChildrenByIdImpl(ItemId, siteid, token, driveid);
            WindowsFormsApplication1.Beans.PassValueChild passvalue = new WindowsFormsApplication1.Beans.PassValueChild();
            passvalue.Key = "folders";
            passvalue.Value = childrenArray;
          string response1 = new JavaScriptSerializer().Serialize(passvalue);
            Logger.WriteStringLog("getChildrenById:"+response1);
            return response1;
        
        }
        /// <summary>
        /// Checks the checkout state of many items with batched GET requests and writes
        /// isCheckedOut and CheckedOutVersion back into the same Children instance, which it also
        /// returns. Requests are numbered, split into groups of 15, and each group is posted to
        /// "/$batch". Responses from all groups are then matched back to items by number. Null or
        /// empty input is returned unchanged.
        /// </summary>
        public static WindowsFormsApplication1.Beans.Children checkIfFileIsCheckedOutBulkCheckout(WindowsFormsApplication1.Beans.Children allchildren,string token,string siteid,string driveid)
        {
            try
            {
                WindowsFormsApplication1.Beans.BulkRequestPOJOList bulkRequest = new WindowsFormsApplication1.Beans.BulkRequestPOJOList();
                List<WindowsFormsApplication1.Beans.BulkRequestPOJO[]> chunks = new List<WindowsFormsApplication1.Beans.BulkRequestPOJO[]>();
               
                if(allchildren!=null && allchildren.value.Length>0)
                {
                    bulkRequest.requests = new WindowsFormsApplication1.Beans.BulkRequestPOJO[allchildren.value.Length];
                    for (int i = 0; i < allchildren.value.Length; i++)
                    {
                        
                        WindowsFormsApplication1.Beans.BulkRequestPOJO request = new WindowsFormsApplication1.Beans.BulkRequestPOJO();

                        // Ids are 1-based and are given out before the split, so they stay unique
                        // across all groups. A batch may answer in any order, so each response is
                        // placed by its id rather than by its position.
                        request.id = (i+1)+"";
                        request.method = WindowsFormsApplication1.Beans.BulkRequestPOJO.getRequestType(WindowsFormsApplication1.Beans.BulkRequestPOJO.RequestTypes.GET);
                        request.headers = SharePointContextUser.AddHeaderValusJSON(token);
                        request.url = string.Format(Globals.isCheckOutURL, siteid,allchildren.value[i].id,driveid);
                        bulkRequest.requests[i] = request;
                    }

                    // The loop runs while steps is less than or equal to the count, so a count
                    // that is a multiple of 15 adds a final empty group. For 30 requests the
                    // groups hold 15, 15 and 0; for 31 they hold 15, 15 and 1. The Length > 0 test
                    // below skips empty groups.
                    for (int steps = 0; steps <= bulkRequest.requests.Length; steps += 15)
                    {

                        chunks.Add(bulkRequest.requests.Skip(steps).Take(15).ToArray());

                    }

                    WindowsFormsApplication1.Beans.BulkResponsePOJOList bulkresponseMain = new WindowsFormsApplication1.Beans.BulkResponsePOJOList();

                    List<WindowsFormsApplication1.Beans.BulkResponsePOJO> responseList = new List<WindowsFormsApplication1.Beans.BulkResponsePOJO>();

                    // i is fixed at the number of groups and j counts up from 0, so each group is
                    // posted once, in order.
                    for (int i = chunks.Count, j = 0; i > 0 && j < i; j++)
                    {

                        WindowsFormsApplication1.Beans.BulkRequestPOJOList bulkrequestInChunks = new WindowsFormsApplication1.Beans.BulkRequestPOJOList();
                        bulkrequestInChunks.requests = chunks[j];
                        if (bulkrequestInChunks.requests.Length > 0)
                        {
                            var json = new JavaScriptSerializer().Serialize(bulkrequestInChunks);
                            Logger.WriteStringLog("checkIfFileIsCheckedOutBulkCheckout: chunk" + j.ToString() + json);
                            var request = new RestRequest("/$batch", Method.POST);
                            request = SharePointContextUser.AddHeaderValus(request, token);
                            Logger.WriteStringLog("Request:" + json + request.Method + " ");
                            request.RequestFormat = DataFormat.Json;
                            request.AddParameter("application/json", json, ParameterType.RequestBody);
                            var response = SharePointContextUser.Login(token).Execute(request);
                            Logger.WriteStringLog("checkIfFileIsCheckedOutBulkCheckout:Response chunk" + j.ToString()+response.Content);
                            WindowsFormsApplication1.Beans.BulkResponsePOJOList bulkresponseInChunks = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.BulkResponsePOJOList>(response.Content);
                            // A group whose reply has no responses array adds nothing, and the
                            // items in that group keep whatever isCheckedOut value they had
                            // before.
                            for (int k = 0; bulkresponseInChunks.responses != null && k < bulkresponseInChunks.responses.Length; k++)
                            {
                                WindowsFormsApplication1.Beans.BulkResponsePOJO value = bulkresponseInChunks.responses[k];
                                responseList.Add(value);

                            }

                        }



                    }

                    bulkresponseMain.responses =responseList.ToArray();

                     
                        

                    for (int i = 0; i < bulkresponseMain.responses.Length; i++)
                    {

                        WindowsFormsApplication1.Beans.BulkResponsePOJO response = bulkresponseMain.responses[i];

                        //find the corresponding object for this id, since the items are in order you consider subtracting the id with 1
                        int index = (int.Parse(response.id));
                        // A response with id "3" updates allchildren.value[2], the third item in
                        // the original listing.
                        index--;
                        Dictionary<string, object> body = bulkresponseMain.responses[i].body;
                        if (body != null && body.ContainsKey("publication"))
                        {
                            // The publication value is turned back into JSON text and parsed again
                            // into the Publication bean. Level "checkout" marks the item as
                            // checked out and copies the version id; any other level, or no
                            // publication at all, clears the flag.
                            string item = body["publication"].ToString();
                            WindowsFormsApplication1.Beans.Publication pub = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Publication>(item);


                            if (pub != null && pub.level == "checkout")
                            {
                                allchildren.value[index].CheckedOutVersion = pub.versionId;
                                allchildren.value[index].isCheckedOut = true;

                            }
                            else
                            {
                                allchildren.value[index].isCheckedOut = false;

                            }
                        }
                        else
                        {
                            allchildren.value[index].isCheckedOut = false;
                        }
                        

                    }

                    return allchildren;
                }

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            return allchildren;
        }
        /// <summary>
        /// Fetches the checkout state of one item and returns its publication, which is null when
        /// the body has none. When the body deserializes to null or anything throws, it returns an
        /// empty Publication with level and versionId "". Callers test for null and for level
        /// "checkout".
        /// </summary>
        public static WindowsFormsApplication1.Beans.Publication checkIfFileIsCheckedOut(string itemid,string siteid, string token,string driveid)
        {
            

            try
            {
                string resource = string.Format(Globals.isCheckOutURL, siteid,itemid,driveid);
                var request = new RestRequest(resource, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + resource + request.Method + " ");
                var response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("checkIfFileIsCheckedOut:Response" + response.Content);
                WindowsFormsApplication1.Beans.PublicationBean pub=Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.PublicationBean>(response.Content);
                if(pub==null)
                {
                    return new WindowsFormsApplication1.Beans.Publication() { level = "", versionId = "" };

                }
                return pub.publication;
                

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            return new WindowsFormsApplication1.Beans.Publication() { level = "", versionId = "" };


        }
        
         /// <summary>
         /// Creates every missing folder on a slash-separated path and returns the item at the full
         /// path. Segments are split on "/" with empty ones dropped. A single segment is created
         /// under the drive root with conflict behavior "rename", so a name clash makes the service
         /// create the folder under another name, and the created item is returned. Longer paths
         /// are checked one prefix at a time and only the missing folders are created.
         /// </summary>
         public static WindowsFormsApplication1.Beans.Child addAnewFolder(string driveid, string siteid, string folderRelativepath, string token)
        {
            
            
            try
            {
                Logger.WriteStringLog("addAnewFolder:folderRelativepath" + folderRelativepath);
                
                string currentPath = "/";
                string[] allFolderNames=folderRelativepath.Split('/');
                // "/A//B/" gives ["A", "B"]. A path with no segments, such as "/" or "", goes to
                // the multi-segment branch, whose loop does not run, so only the final lookup
                // happens.
                allFolderNames=allFolderNames.Where(val=>val!="").ToArray();
                for (int k = 0; allFolderNames.Length > 0 && k < allFolderNames.Length; k++)
                {

                    Logger.WriteStringLog("addAnewFolder folders in path :" + allFolderNames[k] + "\n ");

                }

                try
                {
                    if (allFolderNames.Length == 1)
                    {
                        String resource = string.Format(Globals.CreateFolderRoot, siteid, driveid);

                        var request = new RestRequest(resource, Method.POST);
                        request = SharePointContextUser.AddHeaderValus(request, token);
                        Logger.WriteStringLog("Request:" + resource + request.Method + " ");
                        request.RequestFormat = DataFormat.Json;
                        // The folder name is placed into the JSON text as it is, so it must not
                        // contain characters that need JSON escaping.
                        String data = "{ \"name\": \"" + allFolderNames[0] + "\",  \"folder\": { }, \"@microsoft.graph.conflictBehavior\": \"rename\"}";
                        request.AddParameter("application/json", data, ParameterType.RequestBody);
                        var response = SharePointContextUser.Login(token).Execute(request);
                        Logger.WriteStringLog("addAnewFolder:Response" + response.Content);
                        WindowsFormsApplication1.Beans.Child detail = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Child>(response.Content);
                        fillMap(detail.parentReference, detail);
                        return detail;
                    }
                    else
                    {
                        // For "/A/B" with A present: "/A" is found and currentPath becomes "/A/";
                        // "/A/B" is not found, so its parent "/A" is looked up, B is created under
                        // that id, and currentPath becomes "/A/B/".
                        for (int i = 0; allFolderNames.Length > 0 && i < allFolderNames.Length; i++)
                        {

                            String newPath = allFolderNames[i];
                            currentPath += newPath;

                            Logger.WriteStringLog("addAnewFolder current path :" + currentPath + " ");
                            WindowsFormsApplication1.Beans.Child childresponse;
                            
                            if (currentPath == "/")
                            {
                                childresponse = GetRootDetail(driveid, siteid, token);
                            }
                            else
                            {
                                 childresponse = getItem(currentPath, siteid, token, driveid);
                            }
                            String id = childresponse.id;
                            // The code treats a null id as "does not exist": a lookup of a missing
                            // path yields an item deserialized from an error body, which has no
                            // id.
                            if (id != null)
                            {
                         
                        
                            if(string.IsNullOrEmpty(currentPath))
                            {
                                currentPath = "/";
                            }

                            if (currentPath != "/")
                            {
                                currentPath += "/";
                            }

                            Logger.WriteStringLog("addAnewFolder updating current path :" + currentPath + " ");
                            }
                            else
                            {
                               

                        
                        
                            // currentPath now ends with the new segment and has no trailing slash,
                            // so GetParentDetail resolves the prefix confirmed or created in the
                            // previous pass.
                            WindowsFormsApplication1.Beans.Child item = GetParentDetail(driveid, siteid, currentPath, token);

                            String resource = string.Format(Globals.CreateFolder, siteid, item.id, driveid);
                            var request = new RestRequest(resource, Method.POST);
                            request = SharePointContextUser.AddHeaderValus(request, token);
                            Logger.WriteStringLog("addAnewFolder Request:" + resource + request.Method + " ");
                            request.RequestFormat = DataFormat.Json;

                            String data = "{ \"name\": \"" + newPath + "\",  \"folder\": { }, \"@microsoft.graph.conflictBehavior\": \"rename\"}";

                            request.AddParameter("application/json", data, ParameterType.RequestBody);
                            var response = SharePointContextUser.Login(token).Execute(request);
                            Logger.WriteStringLog("addAnewFolder:Response" + response.Content);
                            WindowsFormsApplication1.Beans.Child detail = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Child>(response.Content);
                            fillMap(detail.parentReference, detail);
                             if(string.IsNullOrEmpty(currentPath))
                            {
                                currentPath = "/";
                            }

                            if (currentPath != "/")
                            {
                                currentPath += "/";
                            }

                            Logger.WriteStringLog("addAnewFolder updating current path :" + currentPath + " ");
                        }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.ErrorRoutine(e);
                    Console.Out.WriteLine(e.Message);
                }


                // The full path is read again after the loop, whether its folders already existed
                // or were just created. Failures inside the loop are logged by the inner catch,
                // and this lookup still runs. If it throws, the outer catch returns null.
                WindowsFormsApplication1.Beans.Child response2 = getItem(folderRelativepath, siteid, token, driveid);
                Logger.WriteStringLog("addAnewFolder:returning folder id" + response2.id+"  "+response2.serverRelativeURL);
                return response2;
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            return null;

        }

        /// <summary>
        /// Fetches the drive's root item, marks it as a folder and adds its checkout state with one
        /// more request. Returns null when anything throws, including when the body is empty.
        /// </summary>
        public static WindowsFormsApplication1.Beans.Child GetRootDetail(string driveid, string siteid,string token)
        {
            WindowsFormsApplication1.Beans.Child detail = null;
            try
            {
                String resource = string.Format(Globals.SHAREPOINTSITEAPIDRIVESROOTDETAIL, siteid, driveid);
                var request = new RestRequest(resource, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + resource + request.Method + " ");
                var response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("GetRootDetail:Response" + response.Content);
                detail = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Child>(response.Content);
                if (detail != null)
                {
                    detail.isFile = false;
                    detail.contentType = "FOLDER";
                    //if isCheckedOut
                    WindowsFormsApplication1.Beans.Publication pub = checkIfFileIsCheckedOut(detail.id, siteid, token, driveid);
                    if (pub!=null && pub.level == "checkout")
                    {
                        detail.isCheckedOut = true;
                        detail.CheckedOutVersion = pub.versionId;
                    }
                    else
                    {

                        detail.isCheckedOut = false;
                    }

              }
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            
            return detail;
        }



        /// <summary>
        /// Looks up the folder that holds childUrl, for example "/A/B" gives "\A", which becomes
        /// "/A", and "/A" gives "/". GetItemId fills the result in single-node mode. A top-level
        /// "/" has no parent: GetDirectoryName returns null, Replace throws, and the catch returns
        /// null.
        /// </summary>
        public static WindowsFormsApplication1.Beans.Child GetParentDetail(string driveid, string siteid, string childUrl,string token)
        {
            WindowsFormsApplication1.Beans.Child detail=null;
            try
            {
                

                String childUrlWithoutFileName = Path.GetDirectoryName(childUrl);
                childUrlWithoutFileName = childUrlWithoutFileName.Replace("\\", "/");
                detail = GetItemId(driveid, childUrlWithoutFileName, siteid,token);

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }

            return detail;

        }
        
        /// <summary>
        /// Walks the remote folder tree depth-first from folderRelativepath and returns, as
        /// "folders" JSON, every file that is checked out. Folders are always descended into and
        /// are never listed, even the starting folder whose checkout state is computed. The array
        /// starts with 100 slots, is grown before each folder's children are examined and is
        /// trimmed to the number found at the end.
        /// </summary>
        public static string WalkDirectoryTreeCheckout(string driveid,string folderRelativepath,string siteid,string token)
        {
            Stack<WindowsFormsApplication1.Beans.Child> childStack = new Stack<WindowsFormsApplication1.Beans.Child>();
            WindowsFormsApplication1.Beans.Child[] listOfCheckOutItem=null;
            listOfCheckOutItem=new WindowsFormsApplication1.Beans.Child[100];
            int lastCheckedOutFileIndex=0;
            // This lookup is outside any try, so a failure here throws to the caller;
            // GetCheckoutFilesInAFolder turns that into null.
            WindowsFormsApplication1.Beans.Child parentFolder = getItem(folderRelativepath, siteid, token, driveid);
              parentFolder = fillJsonCustomPref(parentFolder, siteid, token, true, driveid);
                childStack.Push(parentFolder);

                while (childStack.Count > 0)
                {
                    WindowsFormsApplication1.Beans.Child node = childStack.Pop();
                    Logger.WriteStringLog("WalkDirectoryTreeCheckout:"+node.name);
                    WindowsFormsApplication1.Beans.Child[] childrenList=null;
                    try
                    {
                     // A folder whose listing throws is logged and skipped, and the walk goes on
                     // with the folders left on the stack.
                     childrenList = getChildrenByIdImpl(node.id, siteid, token, driveid);
                    if (childrenList != null && childrenList.Length > 0)
                    {
                        // Growing by at least the number of children means that even a folder
                        // whose children are all checked-out files fits. For example, 100 slots
                        // and a folder with 3 children give 105.
                        Array.Resize(ref listOfCheckOutItem, listOfCheckOutItem.Length +childrenList.Length+2);
                        //now fill this node
                        for (int i = 0; i < childrenList.Length; i++)
                        {
                            // getChildrenByIdImpl already filled each child; this fills it again
                            // in the same non-single mode, so isCheckedOut still comes from the
                            // batch.
                            childrenList[i] = fillJsonCustomPref(childrenList[i], siteid, token, false, driveid);
                            if (childrenList[i].isCheckedOut && (childrenList[i].isFile))
                            {
                                Logger.WriteStringLog("WalkDirectoryTreeCheckout: this is a checkout file" + childrenList[i].name);
                                listOfCheckOutItem[lastCheckedOutFileIndex] = childrenList[i];
                                lastCheckedOutFileIndex++;

                            }
                            else
                            {
                                if (!childrenList[i].isFile)
                                {
                                    Logger.WriteStringLog("WalkDirectoryTreeCheckout: this is a directory" + childrenList[i].name);
                                    childStack.Push(childrenList[i]);
                                }

                            }

                        }
                    }
                    }catch(Exception e)
                    {
                        Logger.ErrorRoutine(e);
                        Console.Out.WriteLine(e.Message);
                    }
                }

                // Trims the array to the files actually stored: 2 hits give a 2-element array, and
                // no hits give an empty one.
                Array.Resize(ref listOfCheckOutItem, lastCheckedOutFileIndex);

                WindowsFormsApplication1.Beans.PassValueChild passvalue = new WindowsFormsApplication1.Beans.PassValueChild();
                passvalue.Key = "folders";
                passvalue.Value = listOfCheckOutItem;
                string response1 = new JavaScriptSerializer().Serialize(passvalue);
                Logger.WriteStringLog("WalkDirectoryTreeCheckout: final output"+response1);
                return response1;
            

        }

        /// <summary>
        /// Runs the checkout walk for a folder path and returns its JSON, or null when the walk
        /// throws, for example when the starting folder cannot be read.
        /// </summary>
        public static string GetCheckoutFilesInAFolder(string driveid,string folderRelativepath,string siteid,string token)
        {

            try
            {
                Logger.WriteStringLog("GetCheckoutFilesInAFolder:" + folderRelativepath);
                return WalkDirectoryTreeCheckout(driveid, folderRelativepath, siteid, token);

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            return null;

        }
                /// <summary>
                /// Looks an item up by path and, when the result has a name, which the code takes
                /// to mean the item was found, fills its path fields and checkout state in
                /// single-node mode. A missing item comes back unfilled, with name null, and
                /// callers test for that; null is returned only when something throws.
                /// </summary>
                public static WindowsFormsApplication1.Beans.Child GetItemId(string driveid, string folderRelativepath,string siteid,string token)
                {
                    try
                    {
                        
                        WindowsFormsApplication1.Beans.Child response= getItem(folderRelativepath, siteid, token, driveid);
                        if(response.name!=null)
                        {
                        response=fillJsonCustomPref(response, siteid, token, true, driveid);
                        }
                       
                            return response;
                        
                    }
                    catch (Exception e)
                    {
                        Logger.ErrorRoutine(e);
                        Console.Out.WriteLine(e.Message);
                    }
                    return null;
                }

                public static WindowsFormsApplication1.Beans.Child getItem(string name,string siteid,string token,string driveid)
                {
                    String resource = string.Format(Globals.GetItem, siteid, name, driveid);
                    var request = new RestRequest(resource, Method.GET);
                    request = SharePointContextUser.AddHeaderValus(request, token);
                    Logger.WriteStringLog("Request:" + resource + request.Method + " ");
                    var response = SharePointContextUser.Login(token).Execute(request);
                    Logger.WriteStringLog("getItem:Response" + response.Content);
                    WindowsFormsApplication1.Beans.Child result = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Child>(response.Content);
                    if (result.file != null)
                    {
                        //Return download url
                        var objects = new JavaScriptSerializer();
                        System.Collections.Generic.IDictionary<string, object> dict = (IDictionary<string, object>)(objects.DeserializeObject(response.Content));
                        var downloadURL = (string)(dict["@microsoft.graph.downloadUrl"]);
                        result.downloadUrl = downloadURL;

                    }
                    return result;

                }

                    /// <summary>
                    /// Writes data into the "fmDependents" field of a list item in the list found
                    /// by getDocumentListId. It sends a PATCH through the client from Login2 and
                    /// only logs the response. JsonConvert.ToString quotes and escapes data, so a"b
                    /// is sent as {"fmDependents": "a\"b"}. Nothing is caught here.
                    /// </summary>
                    public static void updateListIemFMDependant(string siteid,string token,string data,string id)
                    {
                    string documentListId=getDocumentListId(token, siteid);

                      string json = "{\"fmDependents\": " + JsonConvert.ToString(data) + "}";
                        var path = string.Format("/sites/{0}/lists/{1}/items/{2}/fields",siteid,documentListId,id);

                        var request = new RestRequest(path, Method.PATCH);
                        request = SharePointContextUser.AddHeaderValus(request, token);
                        Logger.WriteStringLog("Request:" + path + request.Method + " ");
                        request.AddParameter("application/json",json, ParameterType.RequestBody);

                        var response = SharePointContextUser.Login2(token).Execute(request);
                        Logger.WriteStringLog("updateListIemFMDependant:Response" + response.Content);
            
                    }

                    /// <summary>
                    /// Reads a list item from the "Documents" list together with its fields and
                    /// returns the whole body, parsed and serialized again with Utils.ToJsonString,
                    /// not just fmDependents. Nothing is caught, so a failed request or a body that
                    /// is not JSON throws to the caller.
                    /// </summary>
                    public static string getListIemFMDependant(string siteid,string token,string id)
                    {
                        
                            string documentListId=getDocumentListId(token, siteid);
                            var path = string.Format("/sites/{0}/lists/{1}/items/{2}?expand=fields", siteid,documentListId, id);

                            var request = new RestRequest(path, Method.GET);
                            request = SharePointContextUser.AddHeaderValus(request, token);
                            Logger.WriteStringLog("Request:" + path + request.Method + " ");
                            var response = SharePointContextUser.Login2(token).Execute(request);
                            Logger.WriteStringLog("getListIemFMDependant:Response" + response.Content);
                            var objects = new JavaScriptSerializer();
                            System.Collections.Generic.IDictionary<string, object> dict = (IDictionary<string, object>)(objects.DeserializeObject(response.Content));

                            string result = Utils.ToJsonString(dict);
                        
           
           
           
                        return result;

                    }

        /// <summary>
        /// Reads the signed-in user from /me and copies displayName, id and userPrincipalName, the
        /// last into email. A missing key makes the dictionary indexer throw KeyNotFoundException,
        /// and there is no catch here.
        /// </summary>
        public static WindowsFormsApplication1.Beans.UserDetail getCurrentUser(string token)
        {
            Logger.WriteStringLog("getCurrentUser");
            var path = string.Format("/me");
            var request = new RestRequest(path, Method.GET);
            request = SharePointContextUser.AddHeaderValus(request, token);
            Logger.WriteStringLog("Request:" + path + request.Method + " ");
            var response = SharePointContextUser.Login(token).Execute(request);
            Logger.WriteStringLog("getCurrentUser: After response");
            Logger.WriteStringLog("getCurrentUser:Response" + response.Content);

            var objects = new JavaScriptSerializer();
            WindowsFormsApplication1.Beans.UserDetail userDetail = new WindowsFormsApplication1.Beans.UserDetail();
            System.Collections.Generic.IDictionary<string, object> dict = (IDictionary<string, object>)(objects.DeserializeObject(response.Content));
            userDetail.displayName = (string)dict["displayName"];
            userDetail.id = (string)dict["id"];
            userDetail.email = (string)dict["userPrincipalName"];
            return userDetail;
        
        }

        

        /// <summary>
        /// Searches the map filled by fillMap for a parent reference whose path ends in the given
        /// name, and returns that reference's id, or null when the map is null or nothing matches.
        /// The comparison is exact. The last segment is taken after the final "/": "x/A/B" gives
        /// "B", and a path without "/" is compared whole. With several matching keys, the one found
        /// first while enumerating is returned.
        /// </summary>
        public static string getFolderIdFromName(String name)
        {
            if(ClientContextStatic.folders!=null)
            {
                foreach (var x in ClientContextStatic.folders)
                {
                    int ind=x.Key.path.LastIndexOf("/");
                    String getFolderName=x.Key.path.Substring(ind + 1);
                    if(getFolderName==name)
                    {
                        string id = x.Key.id;

                        return id;
                    }
                
                }
            }
            return null;
        }


        /// <summary>
        /// Walks folders depth-first from the stack and writes nested folder elements. The first
        /// pop of a folder writes its start tag, fetches its children and pushes a closing marker
        /// for it before its child folders. The children therefore pop, and close, before the
        /// marker does. Stack [F1] with child F2 writes &lt;folder F1&gt;&lt;folder
        /// F2&gt;&lt;/folder&gt;&lt;/folder&gt;. Files are only recorded through fillMap.
        /// </summary>
        public static string getDriveChildren(Stack<QueueItem> allchildren,XmlWriter xmlWriter,string token,string siteid,string driveid)
        {
            try
            {
                while (allchildren.Count != 0)
                {

                    QueueItem item = allchildren.Pop();
                    // The first pop of a folder starts its XML element and fetches its children.
                    // A later pop (visited or writeEnd set) only closes that element.
                    if (!item.visited && !item.writeEnd)
                    {
                        xmlWriter.WriteStartElement("folder");
                        xmlWriter.WriteAttributeString("name", item.name);
                        xmlWriter.WriteAttributeString("id", item.id);
                        String resource = string.Format(Globals.SHAREPOINTSITEAPIDRIVESROOTITEM, siteid, item.id, driveid);
                        var request = new RestRequest(resource, Method.GET);
                        request = SharePointContextUser.AddHeaderValus(request, token);
                        Logger.WriteStringLog("Request:" + resource + request.Method + " ");
                        var childrenResponse = SharePointContextUser.Login(token).Execute(request);
                        Logger.WriteStringLog("getDriveChildren:Response" + childrenResponse.Content);
                        WindowsFormsApplication1.Beans.Children childrenList = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Children>(childrenResponse.Content);

                        if (item.isInitial)
                        {
                            fillMap(item.child.parentReference,item.child);
                            item.writeEnd = true;


                        }
                        // The marker is pushed before the child folders, so it sits under them on
                        // the stack and pops only after all of their elements are written and
                        // closed.
                        allchildren.Push(new QueueItem(item.id, true, item.name,item.child,item.isInitial,true));
                        // A children response that cannot be read leaves childrenList null, and
                        // the loop then throws into the catch. That ends the whole walk, and the
                        // caller's WriteEndDocument closes the elements left open.
                        for (int i = 0; i < childrenList.value.Length; i++)
                        {

                            if (childrenList.value[i].folder != null)
                            {
                                allchildren.Push(new QueueItem(childrenList.value[i].id, false, childrenList.value[i].name, childrenList.value[i],true,false));
                            }
                            else
                            {
                                fillMap(childrenList.value[i].parentReference,childrenList.value[i]);
                            }

                        }
                    }
                    else
                    {
                       
                       // Closes the element that the folder's first pop started.
                       xmlWriter.WriteEndElement();
                        
                    }




                }

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }

            return "";
        }

        /// <summary>
        /// Records child under its parent reference in the shared ClientContextStatic.folders,
        /// creating the list the first time the parent is seen. The list's Contains test keeps a
        /// child from being added twice. Which keys and children count as equal depends on how
        /// ParentReferenceDetails and Child define equality.
        /// </summary>
        public static void fillMap(WindowsFormsApplication1.Beans.ParentReferenceDetails parent,WindowsFormsApplication1.Beans.Child child)
        {
            if (ClientContextStatic.folders.ContainsKey(parent) == true)
            {
                List<WindowsFormsApplication1.Beans.Child> temp = ClientContextStatic.folders[parent];
                if (!temp.Contains(child))
                {
                    temp.Add(child);
                }

            }
            else
            {
                ClientContextStatic.folders.Add(parent, new List<WindowsFormsApplication1.Beans.Child>());
                List<WindowsFormsApplication1.Beans.Child> temp = ClientContextStatic.folders[parent];
                if (!temp.Contains(child))
                {

                    temp.Add(child);

                }
            }
        
        }
        
        public static void writeAFile(JObject o, WindowsFormsApplication1.Beans.Child child)
        {
        }

        /// <summary>
        /// Serializes any object with XmlSerializer for its runtime type and returns the text.
        /// Writing to a StringWriter makes the declaration say utf-16. Types that XmlSerializer
        /// cannot handle, such as those without a public parameterless constructor, make it throw
        /// InvalidOperationException, which this method does not catch.
        /// </summary>
        public static string ToXML(Object o)
        {
            var stringwriter = new System.IO.StringWriter();
            var serializer = new System.Xml.Serialization.XmlSerializer(o.GetType());
            serializer.Serialize(stringwriter, o);
            return stringwriter.ToString();
        }

        public static void writeAFolder(JObject o,WindowsFormsApplication1.Beans.Child child)
        {
        }
                    
        /// <summary>
        /// True when the local path names either a directory or a file; both checks return false,
        /// rather than throwing, for invalid or inaccessible paths.
        /// </summary>
        public static bool FileOrDirectoryExists(string name)
        {
            return (Directory.Exists(name) || File.Exists(name));
        }
        /// <summary>
        /// Uploads a local file into the remote folder pathToUpload, or a local directory tree
        /// through WalkDirectoryTree, with basePath deciding how local paths map to remote ones.
        /// Nothing is done when the path does not exist. The return value is always null, and
        /// failures are logged.
        /// </summary>
        public static WindowsFormsApplication1.Beans.Child uploadSimpleFile(string path,string basePath, string pathToUpload, string driveid,string siteid, string token)
        {
        

            try
            {
                // Existence is checked on the backslash form; the path is then switched to forward
                // slashes, which Windows file APIs also accept.
                string Mypath = path.Replace("/", "\\");
                Boolean dirExist = FileOrDirectoryExists(Mypath);
               
                if (dirExist)
                {
                
                    path = path.Replace("\\", "/");
                
                    WindowsFormsApplication1.Beans.Child parentResult=GetItemId(driveid, pathToUpload, siteid, token);
                    
                    FileAttributes attr = File.GetAttributes(path);

                    // A path without the Directory attribute is a single file, which goes into
                    // pathToUpload itself; only a directory upload uses basePath.
                    if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
                    {
                        String parentDir = Path.GetDirectoryName(path);
                        string relativeParentDir = GetRelativePath(parentDir, basePath);
                        string newPath = relativeParentDir;
                        newPath = newPath.Replace("\\", "/");
                        newPath = pathToUpload;
                        Logger.WriteStringLog("upload:" + path + " " + pathToUpload + " " + driveid + "  " + siteid + " " + basePath);
                        uploadSimpleFileImpl(path, pathToUpload, driveid, siteid, token,newPath);
                    }
                    else
                    {
                        WalkDirectoryTree(path, driveid, siteid, token, pathToUpload, path, basePath);
                    }
                    
                }
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            
            }

           
            return null;

        }

        /// <summary>
        /// Uploads one local file: it makes sure the remote folder dirrelativepath exists, makes
        /// sure a file item exists at the target path, and then passes the local file and that
        /// item's id to LargeFileUpload.UploadFileAsync. Returns the remote folder read again, or
        /// an empty Child when the local path does not exist.
        /// </summary>
        public static WindowsFormsApplication1.Beans.Child uploadSimpleFileImpl(string path,string pathToUpload, string driveid, string siteid, string token,string dirrelativepath)
        {

            String Mypath = path.Replace("/", "\\");
            Boolean dirExist = FileOrDirectoryExists(Mypath);
            if (dirExist)
            {
                path = path.Replace("\\", "/");
                dirrelativepath = dirrelativepath.Replace("\\", "/");


                
                Logger.WriteStringLog("uploadSimpleFileImpl:"+path + " " + dirrelativepath + " " + siteid + " " + driveid + " " + siteid+" "+pathToUpload);
                String path2;
                WindowsFormsApplication1.Beans.Child upload2 = GetItemId(driveid, dirrelativepath, siteid, token);
                            // A lookup without a name means the folder is missing, and
                            // addAnewFolder then creates the whole chain.
                            if (upload2.name == null)
                {
                    Logger.WriteStringLog("uploadSimpleFileImpl:parent id is null add new folder");
                    WindowsFormsApplication1.Beans.Child upload = addAnewFolder(driveid, siteid, dirrelativepath, token);
                                
                    upload2 = upload;
                    path2 =dirrelativepath;
                    Logger.WriteStringLog("uploadSimpleFileImpl:"+path + " " + upload2.id + " " + siteid + " " + driveid + " " + siteid + " " + path2 + " " + dirrelativepath);

                }
                            

                FileInfo f = new FileInfo(path);
                string filename =Path.GetFileName(path);
                string fullPathToUpload = pathToUpload;
                // This is a substring test: with the file "report.docx", pathToUpload
                // "/A/report.docx" is used as it is, while "/A" becomes "/A/report.docx".
                if (!pathToUpload.Contains(filename))
                {
                     fullPathToUpload = pathToUpload + '/' + Path.GetFileName(path);
                }

                WindowsFormsApplication1.Beans.Child b = GetItemId(driveid, fullPathToUpload, siteid, token);
                // When nothing exists at the target path, the file item is first created empty so
                // that there is an id for the content upload to target.
                if (b.id == null)
                {
                    // The placeholders are not in argument order: {0} is the site, {3} the drive,
                    // {1} the parent folder id and {2} the trimmed file name. The PUT carries no
                    // body, so the new item has empty content until the content upload runs.
                    var resource = string.Format("/sites/{0}/drives/{3}/items/{1}:/{2}:/content", siteid, upload2.id, f.Name.Trim(), driveid);
                
                    var request = new RestRequest(resource, Method.PUT);
                
                    Logger.WriteStringLog("uploadSimpleFileImpl adding new file:"+path + " " + upload2.id + " " + siteid + " " + driveid + " " + siteid + "  " + dirrelativepath);
                    request = SharePointContextUser.AddHeaderValus(request, token);
                    Logger.WriteStringLog("Request:" + resource + request.Method + " ");
                    var response = SharePointContextUser.Login(token).Execute(request);
                    Logger.WriteStringLog("uploadSimpleFileImpl:Response" + response.Content);
                    WindowsFormsApplication1.Beans.Child detail = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Child>(response.Content);
                    b = detail;
                }
                else
                {

                    b = GetItemId(driveid, fullPathToUpload, siteid, token);
                    Logger.WriteStringLog("uploadSimpleFileImpl gettng item id");

                }

                
                Logger.WriteStringLog("uploadSimpleFileImpl:"+path + " " + b.id + " " + siteid + " " + driveid + " " + siteid + " ");
                        LargeFileUpload.UploadFileAsync(path, b.id,token,siteid,driveid,pathToUpload);
                // The folder is read again after the content upload has been started, and that
                // folder is what the method returns, not the file item.
                WindowsFormsApplication1.Beans.Child child=GetItemId(driveid, dirrelativepath, siteid, token);
                return child;
            }

            return new WindowsFormsApplication1.Beans.Child();
        
            
            
        
        }

        /// <summary>
        /// Restores the second entry in the item's version list and returns true only on a 204
        /// response. For a listing [v3, v2, v1], v2 is restored. With fewer than two versions, or
        /// when the item is not found, nothing is sent and false is returned.
        /// </summary>
        public static Boolean restoreLastVersion(String path,string driveid,string siteid,string token)
        {
           
            try
            {
                WindowsFormsApplication1.Beans.Child item = GetItemId(driveid, path, siteid, token);
                WindowsFormsApplication1.Beans.Versions returnValue = getVersionHistory(driveid, siteid, path, token);
                if (item != null && returnValue != null && returnValue.value != null && returnValue.value.Length > 1)
                {
                    WindowsFormsApplication1.Beans.Version pub = returnValue.value[1];
                    string resource = string.Format("/sites/{0}/drives/{3}/items/{1}/versions/{2}/restoreVersion", siteid, item.id, pub.id, driveid);

                    var request = new RestRequest(resource, Method.POST);

                    Logger.WriteStringLog("Request:" + resource + request.Method + " ");


                    request = SharePointContextUser.AddHeaderValus(request, token);
                    // The POST has no body, so a zero Content-Length header is set explicitly.
                    request.AddHeader("Content-Length", "0");
                    var response = SharePointContextUser.Login(token).Execute(request);
                    Logger.WriteStringLog("restoreLastVersion:Response" + response.Content);
                    if (response.StatusCode.Equals(System.Net.HttpStatusCode.NoContent))
                    {
                        return true;

                    }
                    else
                    {
                        return false;
                    }
                }

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
            return false;
    }

        /// <summary>
        /// Returns the remote folder at pathToUpload, creating the missing chain when the lookup
        /// finds nothing. There is no catch: a null lookup result makes item.name throw to the
        /// caller, which for WalkDirectoryTree is uploadSimpleFile's catch.
        /// </summary>
        public static WindowsFormsApplication1.Beans.Child uploadFolder(string path, string pathToUpload, string driveid, string siteid, string token)
        {

                WindowsFormsApplication1.Beans.Child item = GetItemId(driveid,pathToUpload,siteid,token);
                // A not-found lookup returns an item without a name, and only then is the folder
                // chain created.
                if(item.name == null)
                {
                    WindowsFormsApplication1.Beans.Child item2 = addAnewFolder(driveid, siteid, pathToUpload, token);
                    item = item2;
                }
                return item;
        }


    /// <summary>
    /// Gives filespec relative to folder as a backslash path, with escapes such as %20 decoded.
    /// Both arguments must be absolute, since the Uri constructor throws on relative paths.
    /// "C:\base\sub\f.txt" against "C:\base" gives "sub\f.txt".
    /// </summary>
    public static string GetRelativePath(string filespec, string folder)
    {
        Uri pathUri = new Uri(filespec);
        // Folders must end in a slash
        if (!folder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
        {
            folder += System.IO.Path.DirectorySeparatorChar;
        }

       
        Uri folderUri = new Uri(folder);
        string uri= Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', System.IO.Path.DirectorySeparatorChar));
        // Everything up to and including the last "..\" is cut off: "C:\other\f.txt" against
        // "C:\base" first gives "..\other\f.txt" and then "other\f.txt".
        int last=uri.LastIndexOf("..\\");
        if (last != -1)
        {
            uri = uri.Substring(last + 3);
        }

        return uri;
    }
        /// <summary>
        /// Walks a local directory tree depth-first. Each directory becomes the remote folder
        /// pathToUpload + "/" + its path relative to basePath, created if missing, and then each of
        /// its files is uploaded into that folder. A file that fails is logged and skipped. A
        /// directory whose listing fails is treated as having no files or subdirectories, while a
        /// failure in uploadFolder stops the whole walk.
        /// </summary>
        private static void WalkDirectoryTree(string root, string driveid, string siteid, string token,string pathToUpload,string path,string basePath)
        {
            // Data structure to hold names of subfolders to be
            // examined for files.
            Stack<string> dirs = new Stack<string>();

            dirs.Push(root);

            while (dirs.Count > 0)
            {
                string currentDir = dirs.Pop();
                DirectoryInfo dirInfo = new DirectoryInfo(currentDir);
                string relative = GetRelativePath(dirInfo.FullName, basePath);
                string newParent = relative;
                newParent = newParent.Replace("\\", "/");
                // With basePath "C:\data", the directory "C:\data\proj\sub" and pathToUpload
                // "/Up", the remote folder is "/Up/proj/sub".
                newParent =pathToUpload + "/" + newParent;
                GetItemId(driveid, newParent, siteid, token);
                uploadFolder(dirInfo.FullName, newParent, driveid, siteid, token);


                string[] subDirs = null;
                try
                {
                    subDirs = Directory.GetDirectories(currentDir);
                }
                catch (Exception e)
                {
                    Logger.ErrorRoutine(e);
                    Console.Out.WriteLine(e.Message);
                }

                string[] files = null;
                try
                {
                    files = Directory.GetFiles(currentDir);

                }

                catch (Exception e)
                {
                    Logger.ErrorRoutine(e);
                    Console.Out.WriteLine(e.Message);
                }

                // Perform the required action on each file here.
                if (files != null)
                {
                foreach (string file in files)
                {
                    try
                    {
                        FileInfo fi = new FileInfo(file);
                        String parentDirectory=Path.GetDirectoryName(fi.FullName);
                        // relativeParent can still hold backslashes, such as "/Up/proj\sub";
                        // uploadSimpleFileImpl turns them into forward slashes before the folder
                        // lookup.
                        string relativeParent = pathToUpload+'/'+GetRelativePath(parentDirectory, basePath);
                        string relativeFull=GetRelativePath(fi.FullName, basePath);
                        string newPath = relativeFull;
                        newPath = newPath.Replace("\\", "/");
                        // For "C:\data\proj\a.txt" this gives "/Up/proj/a.txt". The path already
                        // contains the file name, so uploadSimpleFileImpl uses it as the full
                        // target without appending the name again.
                        newPath = pathToUpload + '/' +  newPath;
                        GetItemId(driveid,newPath, siteid, token);
                        Logger.WriteStringLog("WalkDirectoryTree:"+fi.FullName + " " + newPath + " " + driveid + " " + siteid + " " + relativeParent +" "+basePath );
                        uploadSimpleFileImpl(fi.FullName,newPath, driveid, siteid, token,relativeParent);
                    }
                    catch (Exception e)
                    {
                        Logger.ErrorRoutine(e);
                        Console.Out.WriteLine(e.Message);
                    }
                }
                }

              
                // Push the subdirectories onto the stack for traversal.
                // This could also be done before handing the files.
                if (subDirs != null)
                {
                foreach (string str in subDirs)
                {
                    dirs.Push(str);
                }
                }
            }
           
        }

        /// <summary>
        /// Downloads a remote file or folder under pathToDownload, rebuilding each item's
        /// drive-relative folder locally. Folders are handled by listing their children,
        /// downloading files and recursing into subfolders. Local folders follow the drive layout,
        /// not the requested path: a file with folderPath "\A B" and filename "c.docx" goes to
        /// pathToDownload + "\A B\c.docx". Failures are logged.
        /// </summary>
        public static void downloadSimpleFile(string path, string pathToDownload, string driveid, string siteid, string token)
        {

            try
            {
                // Remote paths use forward slashes, so a backslash path given by the caller is
                // converted before the lookup.
                path = path.Replace("\\", "/");
                WindowsFormsApplication1.Beans.Child item = GetItemId(driveid, path, siteid, token);
                if (item != null && item.isFile)//file
                {
                    String filePath = (pathToDownload) + item.folderPath;
                    filePath = filePath.Replace("/", "\\");
                    Directory.CreateDirectory(filePath);

                    filePath = filePath + "\\" + item.file.filename;
                    filePath = filePath.Replace("/", "\\");
                    downloadSimpleFileImpld(item.downloadUrl, filePath, driveid, siteid, token, item);
                }
                else if (item != null && !item.isFile)
                {
                    // A listing that fails comes back null, and the foreach then throws into the
                    // catch, which stops this folder's download.
                    WindowsFormsApplication1.Beans.Child[] allchildren = getChildrenByIdImpl(item.id, siteid, token, driveid);
                    foreach (var x in allchildren) {
                        if (x != null && x.isFile) {

                            String filePath = (pathToDownload) + x.folderPath;
                            filePath = filePath.Replace("/", "\\");
                            Directory.CreateDirectory(filePath);

                            filePath = filePath + "\\" + x.file.filename;
                            filePath = filePath.Replace("/", "\\");
                            downloadSimpleFileImpld(x.downloadUrl, filePath, driveid, siteid, token, x);

                        }
                        else {

                            // serverRelativeURL has no leading slash, for example "A/B", and is
                            // passed as the path for the nested download.
                            downloadSimpleFile(x.serverRelativeURL, pathToDownload,driveid,siteid,token);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.Out.WriteLine(e.Message);
            }
    }

            public static void downloadSimpleFileImpld(string url, string pathToDownload, string driveid, string siteid, string token, WindowsFormsApplication1.Beans.Child item)
            {
                // getItem sets downloadUrl only for files, and only items with a URL are fetched
                // with Utils.downladFileFromURL.
                if (url != null)
                {
                    Utils.downladFileFromURL(url, pathToDownload);
                }
                else
                {
                    Utils.WriteTextAsync(url, pathToDownload);
                }
            }


            /// <summary>
            /// Deletes the item at path and returns true only on a 204 response. The item's id is
            /// logged before the null check, so a null lookup result throws at the log line and the
            /// catch returns false.
            /// </summary>
            public static Boolean deleteAFile(string driveid, string siteid, string path, string token)
            {
                try
                {
                    Logger.WriteStringLog("deleteAFile:"+driveid+" "+path);
                    WindowsFormsApplication1.Beans.Child item = GetItemId(driveid, path, siteid, token);
                Logger.WriteStringLog("deleteAFile:"+driveid + " " + item.id);
                if (item != null)
                    {
                        Logger.WriteStringLog("deleteAFile:parent id is not null");
                        string resource = string.Format("/sites/{0}/drives/{2}/items/{1}", siteid, item.id, driveid);
                        var request = new RestRequest(resource, Method.DELETE);
                    Logger.WriteStringLog("Request:" + resource + request.Method + " ");
                    request = SharePointContextUser.AddHeaderValus(request, token);
                        var response = SharePointContextUser.Login(token).Execute(request);
                    Logger.WriteStringLog("deleteAFile:Response" + response.Content);
                    if (response.StatusCode.Equals(System.Net.HttpStatusCode.NoContent))
                        {
                            return true;

                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.ErrorRoutine(e);
                    Console.Out.WriteLine(e.Message);
                }
                return false;
            }

            /// <summary>
            /// Checks in the item at path with a comment, through the client from Login2, and
            /// returns true only on a 204 response. A null lookup result or any exception gives
            /// false.
            /// </summary>
            public static Boolean checkIn(string driveid, string siteid, string path, string comment, string token)
            {

                try
                {
                    Logger.WriteStringLog("checkIn:"+driveid+" "+path+" "+siteid+"  ");
                    WindowsFormsApplication1.Beans.Child item = GetItemId(driveid, path, siteid, token);
                Logger.WriteStringLog("checkIn:" + driveid + " " + path + " " + siteid + "  ");
                if (item != null)
                    {
                        string resource = string.Format("/sites/{0}/drives/{2}/items/{1}/checkin", siteid, item.id, driveid);

                    var request = new RestRequest(resource, Method.POST);
                        request = SharePointContextUser.AddHeaderValus(request, token);
                        Logger.WriteStringLog("Request:" + resource + request.Method + " ");
                        // The comment is written as an escaped JSON string, so quotes and
                        // backslashes in it stay part of the comment.
                        String data = "{ \"comment\": " + JsonConvert.ToString(comment) + "}";


                        request.AddParameter("application/json", data, ParameterType.RequestBody);
                        var response = SharePointContextUser.Login2(token).Execute(request);
                    Logger.WriteStringLog("checkIn:Response" + response.Content);
                    if (response.StatusCode.Equals(System.Net.HttpStatusCode.NoContent))
                        {
                            return true;

                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.ErrorRoutine(e);
                    Console.Out.WriteLine(e.Message);
                }
                return false;
            }


    /// <summary>
    /// Cancels a checkout in two steps: it checks the file in with a fixed multilingual comment
    /// plus a local timestamp, then calls restoreLastVersion, which restores the second listed
    /// version. It returns true only when both steps succeed; a failed check-in skips the restore.
    /// The timestamp format uses "hh", a 12-hour clock without an AM/PM marker.
    /// </summary>
    public static bool discardCheckOut(string driveid, string siteid, string path, string token)
    {
        WindowsFormsApplication1.Beans.Child item = GetItemId(driveid, path, siteid, token);
 Logger.WriteStringLog("discardCheckOut:" + driveid + " " + path + " " + siteid + "  ");
 if (item != null)
        {

            string comment = "Checkin to cancel checkout/Enregistrement pour annuler la commande/Einchecken, um das Auschecken abzubrechen/チェックインをキャンセルするには、チェックインしてください" + DateTime.Now.ToString("yyyy, MM, dd, hh, mm, ss");
                if (checkIn(driveid, siteid, path, comment, token))
                {
                    if (restoreLastVersion(path,driveid,siteid,token))
                    {
                        return true;
                    }
                }
            }

            return false;

    }

            /// <summary>
            /// Checks out the item at path and returns true only on a 204 response. The checkout
            /// address uses only the drive and item ids, with no site segment, and is sent through
            /// the client from Login2.
            /// </summary>
            public static Boolean checkOut(string driveid, string siteid, string path, string token)
            {

                try
                {
                Logger.WriteStringLog("checkOut:" + driveid + " "+siteid+"  " + path);
                WindowsFormsApplication1.Beans.Child item = GetItemId(driveid, path, siteid, token);

                    if (item != null)
                    {
                        string resource = string.Format("/drives/{0}/items/{1}/checkout", driveid, item.id);

                        var request = new RestRequest(resource, Method.POST);
                    Logger.WriteStringLog("Request:" + resource + request.Method + " ");
                    request = SharePointContextUser.AddHeaderValus(request, token);
                        var response = SharePointContextUser.Login2(token).Execute(request);
                    Logger.WriteStringLog("checkOut:Response" + response.Content);
                    if (response.StatusCode.Equals(System.Net.HttpStatusCode.NoContent))
                        {
                            return true;

                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.ErrorRoutine(e);
                    Console.Out.WriteLine(e.Message);
                }
                return false;
            }

            /// <summary>
            /// Fetches version history for many items with the same scheme as the checkout batch:
            /// ids starting at 1, groups of 15 posted to "/$batch", and responses matched back by
            /// id minus one. Each item gets a Versions object, which is empty when its body has no
            /// "value" or an empty list. The same instance is returned.
            /// </summary>
            public static WindowsFormsApplication1.Beans.Children getVersionHistoryBulkHistory(WindowsFormsApplication1.Beans.Children allchildren, string token, string driveid,string siteid)
            {

                try
                {
                    Logger.WriteStringLog("getVersionHistoryBulkHistory:"+driveid+"  "+siteid+"  ");
                    if(allchildren!=null && allchildren.value.Length>0)
                    {
                    List<WindowsFormsApplication1.Beans.BulkRequestPOJO[]> chunks = new List<WindowsFormsApplication1.Beans.BulkRequestPOJO[]>();
                    WindowsFormsApplication1.Beans.BulkRequestPOJOList bulkRequest = new WindowsFormsApplication1.Beans.BulkRequestPOJOList();
                    bulkRequest.requests = new WindowsFormsApplication1.Beans.BulkRequestPOJO[allchildren.value.Length];
                    for (int i = 0; i < allchildren.value.Length; i++)
                    {
                        WindowsFormsApplication1.Beans.BulkRequestPOJO request = new WindowsFormsApplication1.Beans.BulkRequestPOJO();

                        request.id = (i+1)+"";
                        request.method = WindowsFormsApplication1.Beans.BulkRequestPOJO.getRequestType(WindowsFormsApplication1.Beans.BulkRequestPOJO.RequestTypes.GET);
                        request.headers = SharePointContextUser.AddHeaderValusJSON(token);
                        request.url = string.Format("/sites/{0}/drives/{2}/items/{1}/versions", siteid,allchildren.value[i].id,driveid);
                        bulkRequest.requests[i] = request;
                    }
                    for (int steps = 0; steps <= bulkRequest.requests.Length; steps += 15)
                    {

                        chunks.Add(bulkRequest.requests.Skip(steps).Take(15).ToArray());

                    }

                    WindowsFormsApplication1.Beans.BulkResponsePOJOList bulkresponseMain = new WindowsFormsApplication1.Beans.BulkResponsePOJOList();

                    List<WindowsFormsApplication1.Beans.BulkResponsePOJO> mainResponse = new List<WindowsFormsApplication1.Beans.BulkResponsePOJO>();

                    for (int i = chunks.Count, j = 0; i > 0 && j < i; j++)
                    {

                        WindowsFormsApplication1.Beans.BulkRequestPOJOList bulkrequestinchunks = new WindowsFormsApplication1.Beans.BulkRequestPOJOList();
                        bulkrequestinchunks.requests = chunks[j];
                        if (bulkrequestinchunks.requests.Length > 0)
                        {
                            var json = new JavaScriptSerializer().Serialize(bulkrequestinchunks);
                            Logger.WriteStringLog("getVersionHistoryBulkHistory: chunk" + j.ToString() + driveid + " " + json + " " + siteid + "  ");
                            var request = new RestRequest("/$batch", Method.POST);
                            Logger.WriteStringLog("Request:" + json + request.Method + " ");
                            request = SharePointContextUser.AddHeaderValus(request, token);
                            request.RequestFormat = DataFormat.Json;
                            request.AddParameter("application/json", json, ParameterType.RequestBody);
                            var response = SharePointContextUser.Login(token).Execute(request);
                            Logger.WriteStringLog("getVersionHistoryBulkHistory:Response chunk" + j.ToString() + response.Content);
                            WindowsFormsApplication1.Beans.BulkResponsePOJOList bulkresponse = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.BulkResponsePOJOList>(response.Content);
                            // Here a reply without a responses array throws, unlike in the
                            // checkout batch. The versions are assigned only after all groups are
                            // collected, so an exception at this point leaves every item's
                            // versions unset, and the catch returns the input.
                            for (int k = 0; k < bulkresponse.responses.Length; k++)
                            {
                                WindowsFormsApplication1.Beans.BulkResponsePOJO value = bulkresponse.responses[k];
                                
                                mainResponse.Add(value);

                            }

                        }



                    }

                    bulkresponseMain.responses = mainResponse.ToArray();
                    for (int i=0;i<bulkresponseMain.responses.Length;i++)
                    {
                        
                        WindowsFormsApplication1.Beans.BulkResponsePOJO value = bulkresponseMain. responses[i];
                        //find the corresponding object for this id, since the items are in order you consider subtracting the id with 1
                        int index = (int.Parse(value.id));
                        // A response with id "1" fills allchildren.value[0].
                        index--;
                        Dictionary<string, object> body=bulkresponseMain.responses[i].body;
                        // The body "value" is the version array as a JSON string. An empty result
                        // serialises as "[]", and an error body (a folder's) has no "value": both
                        // get an empty Versions object instead of a parsed list.
                        string valued = body != null && body.ContainsKey("value") ? body["value"].ToString() : "";
                                if (!string.IsNullOrEmpty(valued) && valued != "[]")
                                {
                            // The version array is parsed from the text of the "value" entry into
                            // Version objects and wrapped in a new Versions instance.
                            List<WindowsFormsApplication1.Beans.Version> valueList = Newtonsoft.Json.JsonConvert.DeserializeObject< List<WindowsFormsApplication1.Beans.Version>>(valued);
                            WindowsFormsApplication1.Beans.Versions versions1 = new WindowsFormsApplication1.Beans.Versions();
                            versions1.value = valueList.ToArray<WindowsFormsApplication1.Beans.Version>();
                                    allchildren.value[index].versions = versions1;

                                }
                                else
                                {
                                    allchildren.value[index].versions = new WindowsFormsApplication1.Beans.Versions();
                                }


                    }

                
                    }

                   
                   
                    
                    return allchildren;
                }

                catch (Exception e)
                {
                    Logger.ErrorRoutine(e);
                    Console.Out.WriteLine(e.Message);
                }
                return allchildren;
            }

        /// <summary>
        /// Looks up the item at path and fetches its version list through the client from Login2.
        /// It returns null only when GetItemId returned null. Nothing is caught here, so
        /// restoreLastVersion's catch or the caller handles failures.
        /// </summary>
        public static WindowsFormsApplication1.Beans.Versions getVersionHistory(string driveid, string siteid, string path, string token)
        {
            Logger.WriteStringLog("getVersionHistory:" + driveid + " " + path + " " + siteid+  "  ");
            WindowsFormsApplication1.Beans.Child item = GetItemId(driveid, path, siteid, token);

                    if (item != null)
                    {
                        string resource = string.Format("/sites/{0}/drives/{2}/items/{1}/versions", siteid, item.id, driveid);

                        var request = new RestRequest(resource, Method.GET);
                        request = SharePointContextUser.AddHeaderValus(request, token);
                        Logger.WriteStringLog("Request:" + resource + request.Method + " ");
                        var response = SharePointContextUser.Login2(token).Execute(request);
                    Logger.WriteStringLog("getVersionHistory:Response" + response.Content);
                    WindowsFormsApplication1.Beans.Versions returnValue= Newtonsoft.Json.JsonConvert.DeserializeObject<WindowsFormsApplication1.Beans.Versions>(response.Content);

                        return returnValue;
                    }
            return null;
        }

    }
}
