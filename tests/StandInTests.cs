/*
 * Base class for tests that run SharePointOperstions against a StandIn server. Its constructor
 * starts a server, points the library's static settings at it, signs in, and finds the site and
 * the Documents drive. Dispose stops the server, restores the log path and deletes the per-test
 * folder. Because these settings are static, test classes must not run in parallel, which
 * HelperTests turns off for the assembly. Helpers upload, download and read the log.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using SharePointOnlineConnector;
using SharePointStandIn;
using WindowsFormsApplication1;

// Each test gets its own stand-in on a free loopback port, signed in, with its site and drive found.
public abstract class StandInTests : IDisposable
{
    protected readonly StandIn standIn;
    protected readonly string token, siteid, driveid, local;
    readonly string logFile = Logger.logFile;

    protected StandInTests(int pageSize = 100)
    {
        // Binding to port 0 makes the OS choose a free port, which is released again for StandIn
        // to take.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        standIn = new StandIn(port, pageSize);
        local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(local);
        // The log, folder XML, API base and sign-in authority are all static, so each test
        // redirects them into its own folder and server.
        Logger.logFile = Path.Combine(local, "log.txt");
        Globals.filename = Path.Combine(local, "folders.xml");
        Globals.SHAREPOINTSITEAPI = standIn.Root + "/v1.0";
        AuthToken.Authority = standIn.Root + "/common";
        // Empties the static folders collection, so entries from an earlier test don't carry over.
        ClientContextStatic.folders.Clear();
        token = SharePointOperstions.tokenSiteRoot(standIn.SiteUrl, true, "");
        siteid = SharePointOperstions.tokenSiteRoot(standIn.SiteUrl, false, token);
        driveid = (string)JObject.Parse(SharePointOperstions.getAllDrives(token, siteid, "Documents"))["id"];
    }

    // Writes a local file under local/files/<relative> and uploads that file or folder to remoteFolder.
    protected string Upload(string remoteFolder, string relative, string content = "content")
    {
        string file = Path.Combine(local, "files", relative);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, content);
        SharePointOperstions.uploadSimpleFile(file, Path.GetDirectoryName(file), remoteFolder, driveid, siteid, token);
        // Gives the remote path of the file: "/Up" with "a.txt" gives "/Up/a.txt", and "/" gives
        // "/a.txt" because the trailing slash is trimmed first.
        return remoteFolder.TrimEnd('/') + "/" + Path.GetFileName(file);
    }

    protected string Download(string remotePath)
    {
        string to = Path.Combine(local, Guid.NewGuid().ToString("N"));
        SharePointOperstions.downloadSimpleFile(remotePath, to, driveid, siteid, token);
        // downloadSimpleFile recreates the remote path under to, so the file is read at to
        // followed by remotePath.
        return File.ReadAllText(to + remotePath);
    }

    // The log from the last line that starts with the text on.
    protected string LoggedSince(string text)
    {
        string log = File.ReadAllText(Logger.logFile);
        // LastIndexOf picks the latest entry, so earlier calls in the same test that logged the
        // same text are skipped.
        return log.Substring(log.LastIndexOf(text));
    }

    public void Dispose()
    {
        standIn.Stop();
        Logger.logFile = logFile;
        // Deleting recursively removes the log, the XML and all local files of this test.
        Directory.Delete(local, true);
    }
}
