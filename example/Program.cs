/*
 * Exercises the connector from start to finish against the server at the root URL given first. It
 * points the Graph base and the sign-in authority there, gets a token, and reads the site and its
 * drive id. That token, site id and drive id then go to every later call.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SharePointOnlineConnector;
using WindowsFormsApplication1;

// Uploads a local folder to the stand-in's document library, checks a file out and in, and
// downloads the folder again. Run: mono Example.exe STAND_IN_ROOT_URL LOCAL_FOLDER
class Program
{
    static void Main(string[] args)
    {
        // Trimming '/' matters: for a folder argument of data/, Path.GetFileName below would give
        // an empty name instead of data.
        string root = args[0].TrimEnd('/'), folder = Path.GetFullPath(args[1]).TrimEnd('/');
        // Set these before any call, because SharePointContextUser.Login and
        // AuthToken.GetOauthTokens read these statics each time they run.
        Globals.SHAREPOINTSITEAPI = root + "/v1.0";
        AuthToken.Authority = root + "/common";
        string siteUrl = root + "/sites/team";

        string token = SharePointOperstions.tokenSiteRoot(siteUrl, true, "");
        var site = SharePointOperstions.getSiteDetail(token, siteUrl);
        Console.WriteLine("Site " + site.webUrl + ", signed in as " + site.userdetails.displayName);
        string driveid = (string)JObject.Parse(SharePointOperstions.getAllDrives(token, site.id, "documents"))["id"];

        // For a folder of /home/a/data this is /Upload/data, the path that the check-out and
        // download below use.
        string remote = "/Upload/" + Path.GetFileName(folder);
        SharePointOperstions.uploadSimpleFile(folder, Path.GetDirectoryName(folder), "/Upload", driveid, site.id, token);
        Console.WriteLine("Root: " + SharePointOperstions.getRootChildren(driveid, site.id, token));

        // First() throws when the folder has no files at its top level, since GetFiles does not
        // look into subfolders.
        string file = remote + "/" + Path.GetFileName(Directory.GetFiles(folder).First());
        Console.WriteLine("Check out " + file + ": " + SharePointOperstions.checkOut(driveid, site.id, file, token));
        Console.WriteLine("Checked out: " + SharePointOperstions.GetCheckoutFilesInAFolder(driveid, "/", site.id, token));
        Console.WriteLine("Check in: " + SharePointOperstions.checkIn(driveid, site.id, file, "checked in by the example", token));
        var versions = SharePointOperstions.getVersionHistory(driveid, site.id, file, token);
        Console.WriteLine("Versions: " + string.Join(", ", versions.value.Select(v => v.id)));

        // The download target is a sibling of the source, such as /home/a/data-downloaded.
        string download = folder + "-downloaded";
        SharePointOperstions.downloadSimpleFile(remote, download, driveid, site.id, token);
        Console.WriteLine("Downloaded to " + download);
    }
}
