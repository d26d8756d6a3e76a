/*
 * Exercises the drive operations of SharePointOperstions against the StandIn server that the base
 * class starts. Covered are listing root and folder children, indexing the folder tree into an XML
 * file, creating folders, and uploading and downloading trees. Deleting, checking out and in,
 * discarding check-outs, and reading or restoring versions are covered too. Each test seeds the
 * drive through the base Upload helper, then calls one or more operations. Results are read back
 * as parsed JSON, as typed objects or through Download. Folder listings arrive as a JSON object
 * whose Key is "folders" and whose Value holds the children, which the Folders helper unwraps.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using WindowsFormsApplication1;
using Xunit;

public class DriveTests : StandInTests
{
    /// <summary>
    /// Checking Key first makes a response of the wrong kind fail here, with a clear message,
    /// rather than later as a failed cast on Value.
    /// </summary>
    JArray Folders(string json)
    {
        var answer = JObject.Parse(json);
        Assert.Equal("folders", (string)answer["Key"]);
        return (JArray)answer["Value"];
    }

    [Fact]
    public void RootAndFolderChildrenCarryPathsStateAndVersions()
    {
        Upload("/Up", "a.txt");
        // Upload returns the remote path, here "/r.txt", which is the form checkOut takes.
        string file = Upload("/", "r.txt");
        SharePointOperstions.checkOut(driveid, siteid, file, token);
        var root = Folders(SharePointOperstions.getRootChildren(driveid, siteid, token));
        var checkedOut = root.Single(c => (string)c["name"] == "r.txt");
        Assert.True((bool)checkedOut["isCheckedOut"]);
        Assert.Equal(SharePointOperstions.getCurrentUser(token).id, (string)checkedOut["isCheckedOutByUserId"]);
        // The expected id 2.0 is what the service reports for this file after one upload and one
        // check-out.
        Assert.Equal("2.0", (string)checkedOut["lastVersion"]["id"]);
        // Files get their extension upper-cased with its dot as contentType, while folders get
        // "FOLDER", as checked just below.
        Assert.Equal(".TXT", (string)checkedOut["contentType"]);
        var up = root.Single(c => (string)c["name"] == "Up");
        Assert.Equal("FOLDER", (string)up["contentType"]);
        var inside = Folders(SharePointOperstions.getChildrenById((string)up["id"], siteid, token, driveid)).Single();
        // serverRelativeURL has no leading slash, while folderPath starts with a backslash before
        // the parent folder's name.
        Assert.Equal("Up/a.txt", (string)inside["serverRelativeURL"]);
        Assert.Equal("\\Up", (string)inside["folderPath"]);
        Assert.False((bool)inside["isCheckedOut"]);
        var driveRoot = SharePointOperstions.GetRootDetail(driveid, siteid, token);
        // A top-level folder's parent is the drive root, so its parentReference id must equal the
        // id that GetRootDetail returns.
        Assert.Equal((string)up["parentReference"]["id"], driveRoot.id);
        Assert.Equal("FOLDER", driveRoot.contentType);
    }

    [Fact]
    public void GetDriveChildrenIndexesEveryFolder()
    {
        Upload("/A", "a.txt");
        // C sits inside A, so the index only passes if getDriveChildren recurses instead of
        // listing root folders alone.
        Upload("/A/C", "c.txt");
        Upload("/B", "b.txt");
        Upload("/D", "d.txt");
        // The result is not returned but written to the XML file at Globals.filename, which the
        // base class points into this test's folder.
        SharePointOperstions.getDriveChildren(driveid, siteid, token);
        var xml = XDocument.Load(Globals.filename);
        // Both sides are sorted, so only the set of folder names is checked and not the order of
        // the walk.
        Assert.Equal(new[] { "A", "C", "B", "D" }.OrderBy(n => n), xml.Descendants("folder").Select(f => (string)f.Attribute("name")).OrderBy(n => n));
        // Nesting survives in the XML: the element for C must be a child of the element for A.
        Assert.Equal("A", (string)xml.Descendants("folder").Single(f => (string)f.Attribute("name") == "C").Parent.Attribute("name"));
        // getFolderIdFromName gets only the last segment, e.g. "C" for "/A/C", and must return the
        // same id that getItem finds for the full path.
        foreach (string path in new[] { "/A", "/A/C", "/B" })
            Assert.Equal(SharePointOperstions.getItem(path, siteid, token, driveid).id, SharePointOperstions.getFolderIdFromName(path.Split('/').Last()));
    }

    [Fact]
    public void AddAnewFolderCreatesTheMissingFoldersOfAPath()
    {
        // Neither A nor B exists yet, so the call must create both levels and return B.
        var folder = SharePointOperstions.addAnewFolder(driveid, siteid, "/A/B", token);
        Assert.Equal("B", folder.name);
        Assert.Equal(folder.id, SharePointOperstions.getItem("/A/B", siteid, token, driveid).id);
        // Only C is missing here, since A and B already exist.
        var again = SharePointOperstions.uploadFolder(local, "/A/B/C", driveid, siteid, token);
        Assert.Equal(again.id, SharePointOperstions.getItem("/A/B/C", siteid, token, driveid).id);
        // Uploading a folder that already exists returns it: its id matches B's parent, and the
        // root still holds a single child, A.
        Assert.Equal(folder.parentReference.id, SharePointOperstions.uploadFolder(local, "/A", driveid, siteid, token).id);
        Assert.Single(JObject.Parse(SharePointOperstions.getRootChildren(driveid, siteid, token))["Value"]);
    }

    [Fact]
    public void UploadSimpleFileUploadsAFolderTreeToANewPath()
    {
        // This seeds local/files/docs/a.txt; the /Unused upload only matters for creating the
        // local file that the later call uploads again.
        Upload("/Unused", "docs/a.txt", "one");
        File.WriteAllText(Path.Combine(local, "files", "docs", "b.txt"), "two");
        Directory.CreateDirectory(Path.Combine(local, "files", "docs", "sub"));
        File.WriteAllText(Path.Combine(local, "files", "docs", "sub", "c.txt"), "three");
        // With docs as source and files as base, remote paths keep the part after the base, so
        // docs/sub/c.txt lands at /New/Place/docs/sub/c.txt.
        SharePointOperstions.uploadSimpleFile(Path.Combine(local, "files", "docs"), Path.Combine(local, "files"), "/New/Place", driveid, siteid, token);
        Assert.Equal("one", Download("/New/Place/docs/a.txt"));
        Assert.Equal("two", Download("/New/Place/docs/b.txt"));
        Assert.Equal("three", Download("/New/Place/docs/sub/c.txt"));
    }

    [Fact]
    public void DownloadSimpleFileRebuildsAFolderTree()
    {
        // Spaces in file and folder names must survive the round trip.
        Upload("/D", "My File.txt", "spaced");
        Upload("/D/Sub Folder", "c.txt", "deep");
        string to = Path.Combine(local, "down");
        // Downloading "/D" into to recreates the folder D itself under to, not just its contents.
        SharePointOperstions.downloadSimpleFile("/D", to, driveid, siteid, token);
        Assert.Equal("spaced", File.ReadAllText(Path.Combine(to, "D", "My File.txt")));
        Assert.Equal("deep", File.ReadAllText(Path.Combine(to, "D", "Sub Folder", "c.txt")));
    }

    [Fact]
    public void DeleteAFileIsFalseOnceThePathIsGone()
    {
        string file = Upload("/", "a.txt");
        Assert.True(SharePointOperstions.deleteAFile(driveid, siteid, file, token));
        // getItem on a removed path gives an item whose id is null, not a null item.
        Assert.Null(SharePointOperstions.getItem(file, siteid, token, driveid).id);
        // Deleting the same path again returns false instead of throwing.
        Assert.False(SharePointOperstions.deleteAFile(driveid, siteid, file, token));
    }

    [Fact]
    public void CheckOutAndCheckInRefuseAFileInTheWrongState()
    {
        string file = Upload("/", "a.txt");
        // Checking in a file that is not checked out returns false; a second check-out at 107 is
        // refused in the same way.
        Assert.False(SharePointOperstions.checkIn(driveid, siteid, file, "not out", token));
        Assert.True(SharePointOperstions.checkOut(driveid, siteid, file, token));
        Assert.False(SharePointOperstions.checkOut(driveid, siteid, file, token));
        Assert.True(SharePointOperstions.checkIn(driveid, siteid, file, "done", token));
        // value[0] is the newest version, so this reads the version the check-in produced.
        Assert.Equal("3.0", SharePointOperstions.getVersionHistory(driveid, siteid, file, token).value[0].id);
    }

    [Fact]
    public void DiscardCheckOutDropsTheChangesMadeWhileOut()
    {
        string file = Upload("/", "a.txt", "before");
        SharePointOperstions.checkOut(driveid, siteid, file, token);
        Upload("/", "a.txt", "changed");
        // While the file is checked out, the second upload changes what Download reads.
        Assert.Equal("changed", Download(file));
        Assert.True(SharePointOperstions.discardCheckOut(driveid, siteid, file, token));
        Assert.Equal("before", Download(file));
        // Discarding leaves the file no longer checked out, so a check-in afterwards returns
        // false.
        Assert.False(SharePointOperstions.checkIn(driveid, siteid, file, "not out", token));
    }

    [Fact]
    public void VersionsAreListedNewestFirstAndTheLastOneRestores()
    {
        string file = Upload("/", "a.txt", "one");
        Upload("/", "a.txt", "two");
        var versions = SharePointOperstions.getVersionHistory(driveid, siteid, file, token);
        // Versions come newest first.
        Assert.Equal(new[] { "3.0", "2.0", "1.0" }, versions.value.Select(v => v.id));
        var by = JObject.Parse(SharePointOperstions.getUserIDforAVersion(driveid, siteid, file, token, "2.0"));
        Assert.Equal(SharePointOperstions.getCurrentUser(token).id, (string)by["user"]["id"]);
        // An unknown version id gives an empty string, not JSON.
        Assert.Equal("", SharePointOperstions.getUserIDforAVersion(driveid, siteid, file, token, "9.0"));
        Assert.True(SharePointOperstions.restoreLastVersion(file, driveid, siteid, token));
        // After restoreLastVersion the file reads "one", the first uploaded content, not the
        // current "two".
        Assert.Equal("one", Download(file));
    }

    [Fact]
    public void GetCheckoutFilesInAFolderWalksItsSubfolders()
    {
        Upload("/A", "a.txt");
        string deep = Upload("/A/B", "b.txt");
        string top = Upload("/", "c.txt");
        SharePointOperstions.checkOut(driveid, siteid, deep, token);
        SharePointOperstions.checkOut(driveid, siteid, top, token);
        // Only checked-out files are returned: a.txt is never checked out, and b.txt, two levels
        // down, is found from the root.
        var all = Folders(SharePointOperstions.GetCheckoutFilesInAFolder(driveid, "/", siteid, token));
        Assert.Equal(new[] { "b.txt", "c.txt" }, all.Select(c => (string)c["name"]).OrderBy(n => n));
        // Starting from /A leaves out c.txt, which is at the root.
        var underA = Folders(SharePointOperstions.GetCheckoutFilesInAFolder(driveid, "/A", siteid, token));
        Assert.Equal("b.txt", (string)underA.Single()["name"]);
    }
}
