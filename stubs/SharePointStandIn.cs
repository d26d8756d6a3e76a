// A stand-in for SharePoint Online, Microsoft Graph and the Microsoft sign-in service, which can't
// be had here. It serves, from memory, only the calls that the library makes: one user, one site with
// one document library (its drive and its list), on an HttpListener at 127.0.0.1.
// Run: mono SharePointStandIn.exe PORT [PAGE_SIZE]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace SharePointStandIn
{
    public class StandIn
    {
        class Item
        {
            public string Id = Guid.NewGuid().ToString("N");
            public string Name;
            public Item Parent;
            public bool IsFolder;
            public int ListItemId;
            public byte[] Content = new byte[0];
            public bool CheckedOut;
            public List<KeyValuePair<string, byte[]>> Versions = new List<KeyValuePair<string, byte[]>>();
            public JObject Fields = new JObject();
        }

        class Upload
        {
            public Item Item;
            public byte[] Data;
        }

        readonly HttpListener listener = new HttpListener();
        readonly int pageSize;
        public readonly string Root;
        public readonly string SiteUrl;
        readonly string siteId = Guid.NewGuid().ToString("N"), driveId = Guid.NewGuid().ToString("N"), listId = Guid.NewGuid().ToString("N");
        readonly JObject user = new JObject { ["id"] = Guid.NewGuid().ToString(), ["displayName"] = "Adele Vance", ["userPrincipalName"] = "adele@example.com" };
        readonly HashSet<string> codes = new HashSet<string>(), tokens = new HashSet<string>(), refreshTokens = new HashSet<string>();
        readonly Dictionary<string, Item> items = new Dictionary<string, Item>();
        readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();
        readonly Item root;
        int lastListItemId;

        public static void Main(string[] args)
        {
            var standIn = new StandIn(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 200);
            Console.WriteLine("Serving " + standIn.SiteUrl);
            Thread.Sleep(Timeout.Infinite);
        }

        public StandIn(int port, int pageSize)
        {
            this.pageSize = pageSize;
            Root = "http://127.0.0.1:" + port;
            SiteUrl = Root + "/sites/team";
            root = new Item { Name = "root", IsFolder = true };
            items[root.Id] = root;
            listener.Prefixes.Add(Root + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        string DriveUrl { get { return SiteUrl + "/Shared%20Documents"; } }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception e) { Send(context.Response, 500, Error("generalException", e.Message)); }
            }
        }

        static JObject Error(string code, string message)
        {
            return new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } };
        }

        static void Send(HttpListenerResponse response, int status, JToken json)
        {
            response.StatusCode = status;
            if (json != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json.ToString());
                response.ContentType = "application/json";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        string Issue(HashSet<string> into)
        {
            string value = Guid.NewGuid().ToString("N");
            into.Add(value);
            return value;
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.RawUrl.Split('?')[0];
            NameValueCollection query = request.QueryString;
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            if (path.EndsWith("/oauth2/authorize"))
            {
                // In place of a sign-in page, the code goes back to the redirect URI at once.
                context.Response.Redirect(query["redirect_uri"] + "?code=" + Issue(codes));
                context.Response.Close();
                return;
            }
            if (path.EndsWith("/oauth2/token"))
            {
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
                // Neither client_id nor redirect_uri is checked, and a refresh token stays usable
                // after it is traded; Microsoft's sign-in service rejects a client_id that is not
                // registered.
                bool granted = form["grant_type"] == "authorization_code" ? codes.Remove(form["code"] ?? "") : form["grant_type"] == "refresh_token" && refreshTokens.Contains(form["refresh_token"] ?? "");
                // The answer states expires_in as 3600, but tokens here never lapse, whereas
                // Microsoft's access tokens stop working once that time has passed.
                if (!granted)
                    Send(context.Response, 400, new JObject { ["error"] = "invalid_grant" });
                else
                    Send(context.Response, 200, new JObject { ["token_type"] = "Bearer", ["expires_in"] = 3600, ["resource"] = form["resource"], ["access_token"] = Issue(tokens), ["refresh_token"] = Issue(refreshTokens) });
                return;
            }
            // Only the first credential counts, as the library may send two in one header; the
            // download and upload URLs carry theirs, as Graph's pre-authenticated URLs do.
            string credential = (request.Headers["Authorization"] ?? "").Split(',')[0].Trim();
            string token = query["tempauth"] ?? credential.Substring(credential.IndexOf(' ') + 1);
            // Any token issued here passes at every endpoint, whatever resource it was requested
            // for; Graph and SharePoint each reject a token whose audience is not their own.
            if (!tokens.Contains(token))
            {
                Send(context.Response, 401, Error("InvalidAuthenticationToken", "Access token is empty or not valid."));
                return;
            }
            if (path.StartsWith("/download/") && items.ContainsKey(path.Substring(10)))
            {
                byte[] content = items[path.Substring(10)].Content;
                context.Response.ContentType = "application/octet-stream";
                context.Response.OutputStream.Write(content, 0, content.Length);
                context.Response.Close();
                return;
            }
            var result = path.StartsWith("/upload/") ? Chunk(path.Substring(8), request.Headers["Content-Range"], body, token)
                : path.Contains("/_api/") ? CheckedOutBy(Uri.UnescapeDataString(path))
                : path.StartsWith("/v1.0/") ? Graph(request.HttpMethod, path.Substring(5), query, body, token)
                : NotFound();
            Send(context.Response, result.Key, result.Value);
        }

        static KeyValuePair<int, JToken> Reply(int status, JToken json)
        {
            return new KeyValuePair<int, JToken>(status, json);
        }

        static KeyValuePair<int, JToken> NotFound()
        {
            return Reply(404, Error("itemNotFound", "The resource could not be found."));
        }

        // SharePoint's REST API: who checked out the file at a server-relative URL.
        KeyValuePair<int, JToken> CheckedOutBy(string path)
        {
            var match = Regex.Match(path, @"GetFileByServerRelativeUrl\('(.*)'\)/CheckedOutByUser/LoginName$");
            string library = Uri.UnescapeDataString(new Uri(DriveUrl).AbsolutePath) + "/";
            Item item = match.Success && match.Groups[1].Value.StartsWith(library) ? Find(match.Groups[1].Value.Substring(library.Length)) : null;
            if (item == null || !item.CheckedOut)
                return Reply(404, Error("-2147024894, System.IO.FileNotFoundException", "The file is not checked out."));
            // Returns the bare principal name, whereas SharePoint Online gives a claims-encoded
            // login name.
            return Reply(200, new JObject { ["value"] = user["userPrincipalName"] });
        }

        KeyValuePair<int, JToken> Graph(string method, string path, NameValueCollection query, byte[] body, string token)
        {
            var s = path.Trim('/').Split('/').ToList();
            if (s[0] == "me")
                return Reply(200, user);
            if (s[0] == "$batch")
                return Batch(body, token);
            if (s[0] != "sites" && s[0] != "drives" || s.Count < 2)
                return NotFound();
            if (s[0] == "sites" && s[1].EndsWith(":"))
            {
                // A site by host name and server-relative path.
                var site = new Uri(SiteUrl);
                bool found = s[1].TrimEnd(':') == site.Host && Uri.UnescapeDataString("/" + string.Join("/", s.Skip(2))).TrimEnd('/').Equals(site.AbsolutePath, StringComparison.OrdinalIgnoreCase);
                return found ? Reply(200, Site()) : Reply(404, Error("itemNotFound", "Requested site could not be found"));
            }
            if (s[0] == "sites")
            {
                if (s[1] != siteId)
                    return NotFound();
                if (s.Count == 2)
                    return Reply(200, Site());
                s.RemoveRange(0, 2);
                if (s[0] == "lists")
                    return Lists(method, s, query, body);
                if (s.Count == 1 && s[0] == "drives")
                    return Reply(200, new JObject { ["value"] = new JArray(Drive()) });
            }
            if (s[0] != "drives" || s.Count < 2 || s[1] != driveId)
                return NotFound();
            if (s.Count == 2)
                return Reply(200, Drive());
            if (s[2] == "root")
                return ItemCall(method, root, s.Skip(3).ToList(), body, token);
            if (s[2].StartsWith("root:"))
            {
                Item item = Find(Uri.UnescapeDataString(string.Join("/", s.Skip(2)).Substring(5)));
                return item == null ? NotFound() : ItemCall(method, item, new List<string>(), body, token);
            }
            if (s[2] != "items" || s.Count < 4)
                return NotFound();
            if (s[3].EndsWith(":") && s.Count == 6 && s[5] == "content" && method == "PUT")
                return Content(s[3].TrimEnd(':'), Uri.UnescapeDataString(s[4].TrimEnd(':')), body, token);
            return items.ContainsKey(s[3]) ? ItemCall(method, items[s[3]], s.Skip(4).ToList(), body, token) : NotFound();
        }

        KeyValuePair<int, JToken> Batch(byte[] body, string token)
        {
            var responses = new JArray();
            // Entries run one by one in the order sent, with no limit on their number; Graph
            // accepts at most 20 requests per batch and may answer them in a different order.
            foreach (JObject entry in JObject.Parse(Encoding.UTF8.GetString(body))["requests"])
            {
                string[] url = ((string)entry["url"]).Split(new[] { '?' }, 2);
                byte[] entryBody = entry["body"] == null ? new byte[0] : Encoding.UTF8.GetBytes(entry["body"].ToString());
                var result = Graph((string)entry["method"], url[0], HttpUtility.ParseQueryString(url.Length > 1 ? url[1] : ""), entryBody, token);
                responses.Add(new JObject { ["id"] = entry["id"], ["status"] = result.Key, ["body"] = result.Value });
            }
            return Reply(200, new JObject { ["responses"] = responses });
        }

        KeyValuePair<int, JToken> Lists(string method, List<string> s, NameValueCollection query, byte[] body)
        {
            if (s.Count == 1)
                return Reply(200, new JObject { ["value"] = new JArray(new JObject { ["id"] = listId, ["name"] = "Shared Documents", ["displayName"] = "Documents", ["webUrl"] = DriveUrl }) });
            if (s[1] != listId || s.Count < 3 || s[2] != "items")
                return NotFound();
            var listItems = items.Values.Where(i => i != root).OrderBy(i => i.ListItemId).ToList();
            if (s.Count == 3)
            {
                // Here the skip token is a plain item offset; Graph's $skiptoken is an opaque
                // value that a client can only take from @odata.nextLink.
                int skip = int.Parse(query["$skiptoken"] ?? "0");
                var page = new JObject { ["value"] = new JArray(listItems.Skip(skip).Take(pageSize).Select(ListItem)) };
                if (skip + pageSize < listItems.Count)
                    page["@odata.nextLink"] = Root + "/v1.0/sites/" + siteId + "/lists/" + listId + "/items?expand=fields&$skiptoken=" + (skip + pageSize);
                return Reply(200, page);
            }
            Item item = listItems.FirstOrDefault(i => i.ListItemId.ToString() == s[3]);
            if (item == null)
                return NotFound();
            if (s.Count == 5 && s[4] == "fields" && method == "PATCH")
            {
                item.Fields.Merge(JObject.Parse(Encoding.UTF8.GetString(body)));
                return Reply(200, ListItem(item)["fields"]);
            }
            return s.Count == 4 ? Reply(200, ListItem(item)) : NotFound();
        }

        KeyValuePair<int, JToken> ItemCall(string method, Item item, List<string> rest, byte[] body, string token)
        {
            string call = method + " " + string.Join("/", rest.Take(1));
            switch (call)
            {
                case "GET ":
                    return Reply(200, Json(item, token));
                case "DELETE ":
                    if (item == root)
                        return Reply(403, Error("accessDenied", "The root can't be deleted."));
                    // Items are removed for good, while Graph's DELETE moves them to the recycle
                    // bin.
                    foreach (var gone in items.Values.Where(i => Under(i, item)).ToList())
                        items.Remove(gone.Id);
                    return Reply(204, null);
                case "GET children":
                    return Reply(200, new JObject { ["value"] = new JArray(items.Values.Where(i => i.Parent == item).OrderBy(i => i.Name).Select(i => Json(i, token))) });
                case "POST children":
                    JObject folder = JObject.Parse(Encoding.UTF8.GetString(body));
                    string name = (string)folder["name"];
                    bool rename = (string)folder["@microsoft.graph.conflictBehavior"] == "rename";
                    for (int n = 1; rename && Child(item, name) != null; n++)
                        name = folder["name"] + " " + n;
                    if (Child(item, name) != null)
                        return Reply(409, Error("nameAlreadyExists", "The specified item name already exists."));
                    return Reply(201, Json(Add(item, name, true), token));
                case "POST createUploadSession":
                    string id = Guid.NewGuid().ToString("N");
                    uploads[id] = new Upload { Item = item };
                    // The session never expires, even though the answer gives an expiration time;
                    // Graph's upload sessions lapse.
                    return Reply(200, new JObject { ["uploadUrl"] = Root + "/upload/" + id + "?tempauth=" + token, ["expirationDateTime"] = DateTime.UtcNow.AddHours(1).ToString("o") });
                case "POST checkout":
                    if (item.CheckedOut)
                        return Reply(423, Error("resourceLocked", "The file is checked out already."));
                    item.CheckedOut = true;
                    return Reply(204, null);
                case "POST checkin":
                    if (!item.CheckedOut)
                        return Reply(400, Error("invalidRequest", "The file is not checked out."));
                    // The request body is ignored, so the check-in comment that Graph accepts is
                    // dropped.
                    item.CheckedOut = false;
                    AddVersion(item);
                    return Reply(204, null);
                case "GET versions":
                    // Only files keep versions: a folder's answer is an error with no value.
                    if (item.IsFolder)
                        return Reply(400, Error("invalidRequest", "A folder has no versions."));
                    return Reply(200, new JObject { ["value"] = new JArray(item.Versions.Select(v => new JObject { ["id"] = v.Key, ["size"] = v.Value.Length, ["lastModifiedBy"] = new JObject { ["user"] = user } })) });
                case "POST versions":
                    var version = item.Versions.FirstOrDefault(v => rest.Count == 3 && v.Key == rest[1] && rest[2] == "restoreVersion");
                    if (version.Value == null)
                        return NotFound();
                    item.Content = version.Value;
                    AddVersion(item);
                    return Reply(204, null);
            }
            return Reply(400, Error("invalidRequest", "Unsupported call " + call));
        }

        // PUT items/{parent}:/{name}:/content: a new file, or new content for the one of that name.
        KeyValuePair<int, JToken> Content(string parentId, string name, byte[] body, string token)
        {
            if (!items.ContainsKey(parentId))
                return NotFound();
            Item item = Child(items[parentId], name);
            if (item != null)
                Write(item, body);
            else
            {
                item = Add(items[parentId], name, false);
                item.Content = body;
                AddVersion(item);
            }
            return Reply(201, Json(item, token));
        }

        KeyValuePair<int, JToken> Chunk(string id, string range, byte[] body, string token)
        {
            var match = Regex.Match(range ?? "", @"bytes (\d+)-(\d+)/(\d+)");
            if (!uploads.ContainsKey(id) || !match.Success)
                return Reply(400, Error("invalidRange", "No upload session or Content-Range."));
            Upload upload = uploads[id];
            long start = long.Parse(match.Groups[1].Value), end = long.Parse(match.Groups[2].Value);
            upload.Data = upload.Data ?? new byte[long.Parse(match.Groups[3].Value)];
            // Chunks are taken in any order and at any size; Graph wants fragments uploaded in
            // order and sized in multiples of 320 KiB.
            Array.Copy(body, 0, upload.Data, start, end - start + 1);
            if (end + 1 < upload.Data.Length)
                return Reply(202, new JObject { ["nextExpectedRanges"] = new JArray((end + 1) + "-") });
            uploads.Remove(id);
            Write(upload.Item, upload.Data);
            return Reply(201, Json(upload.Item, token));
        }

        // A content write is a new major version, but while the file is checked out it changes the
        // content alone, until the check-in.
        void Write(Item item, byte[] content)
        {
            item.Content = content;
            if (!item.CheckedOut)
                AddVersion(item);
        }

        Item AddVersion(Item item)
        {
            item.Versions.Insert(0, new KeyValuePair<string, byte[]>((item.Versions.Count + 1) + ".0", item.Content));
            return item;
        }

        Item Add(Item parent, string name, bool folder)
        {
            var item = new Item { Name = name, Parent = parent, IsFolder = folder, ListItemId = ++lastListItemId };
            item.Fields["LinkFilenameNoMenu"] = name;
            items[item.Id] = item;
            return item;
        }

        Item Child(Item parent, string name)
        {
            return items.Values.FirstOrDefault(i => i.Parent == parent && i.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        Item Find(string path)
        {
            Item item = root;
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                if ((item = Child(item, name)) == null)
                    return null;
            return item;
        }

        static bool Under(Item item, Item folder)
        {
            return item == folder || item.Parent != null && Under(item.Parent, folder);
        }

        static string PathOf(Item item)
        {
            return item.Parent == null ? "" : PathOf(item.Parent) + "/" + item.Name;
        }

        JObject Site()
        {
            return new JObject { ["id"] = siteId, ["name"] = "team", ["displayName"] = "Team", ["webUrl"] = SiteUrl };
        }

        JObject Drive()
        {
            return new JObject { ["id"] = driveId, ["name"] = "Documents", ["driveType"] = "documentLibrary", ["webUrl"] = DriveUrl };
        }

        JObject ListItem(Item item)
        {
            return new JObject { ["id"] = item.ListItemId.ToString(), ["webUrl"] = WebUrl(item), ["fields"] = item.Fields };
        }

        string WebUrl(Item item)
        {
            return DriveUrl + string.Concat(PathOf(item).Split('/').Skip(1).Select(n => "/" + Uri.EscapeDataString(n)));
        }

        JObject Json(Item item, string token)
        {
            var json = new JObject
            {
                ["id"] = item.Id,
                ["name"] = item.Name,
                ["webUrl"] = WebUrl(item),
                ["size"] = item.Content.Length,
                ["lastModifiedBy"] = new JObject { ["user"] = user },
            };
            if (item.Parent == null)
                json["root"] = new JObject();
            else
                json["parentReference"] = new JObject { ["driveId"] = driveId, ["id"] = item.Parent.Id, ["path"] = "/drives/" + driveId + "/root:" + PathOf(item.Parent) };
            if (item.IsFolder)
                json["folder"] = new JObject { ["childCount"] = items.Values.Count(i => i.Parent == item) };
            else
            {
                json["file"] = new JObject { ["mimeType"] = "application/octet-stream" };
                json["publication"] = new JObject { ["level"] = item.CheckedOut ? "checkout" : "published", ["versionId"] = item.Versions[0].Key };
                json["@microsoft.graph.downloadUrl"] = Root + "/download/" + item.Id + "?tempauth=" + token;
            }
            return json;
        }
    }
}
