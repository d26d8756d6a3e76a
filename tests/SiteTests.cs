/*
 * Covers site-level calls against the StandIn server: sign-in and site id lookup, site and user
 * details, and finding drives and lists. Reading and writing the fmDependents list field, and
 * logging who has a file checked out, are covered as well. Calls that only log their response are
 * checked through the per-test log file with LoggedSince. PagedListTests runs the document listing
 * with a page size of 2, so five documents span three pages.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using WindowsFormsApplication1;
using Xunit;

public class SiteTests : StandInTests
{
    [Fact]
    public void SignInGivesATokenThatTheServiceTakes()
    {
        Assert.NotEqual("", siteid);
        // tokenSiteRoot has two modes: with true it signs in and returns a token, with false it
        // returns the site id for that token. A token the service rejects gives an empty string.
        Assert.Equal("", SharePointOperstions.tokenSiteRoot(standIn.SiteUrl, false, "not-a-token"));
    }

    [Fact]
    public void GetSiteDetailReturnsTheSiteAndTheSignedInUser()
    {
        var site = SharePointOperstions.getSiteDetail(token, standIn.SiteUrl);
        Assert.Equal(siteid, site.id);
        Assert.Equal(standIn.SiteUrl, site.webUrl);
        Assert.Equal("adele@example.com", site.userdetails.email);
        // A site URL the service doesn't know yields null rather than an empty object.
        Assert.Null(SharePointOperstions.getSiteDetail(token, standIn.Root + "/sites/other"));
    }

    [Fact]
    public void GetAllDrivesFindsADriveByNameInAnyCase()
    {
        // The drive name is matched regardless of case; an unknown name gives an empty string.
        var drive = JObject.Parse(SharePointOperstions.getAllDrives(token, siteid, "dOCUMENTS"));
        Assert.Equal(driveid, (string)drive["id"]);
        Assert.Equal((string)drive["webUrl"], SharePointOperstions.getDriveWebUrl(siteid, driveid, token));
        Assert.Equal("", SharePointOperstions.getAllDrives(token, siteid, "Other"));
    }

    [Fact]
    public void ListsAreLoggedAndTheDocumentsListIsFound()
    {
        string id = SharePointOperstions.getDocumentListId(token, siteid);
        Assert.NotEqual("", id);
        SharePointOperstions.getAllLists(token, siteid);
        // getAllLists only writes its response to the log, so the id is searched for from the last
        // "getAllLists:Response" entry onward.
        Assert.Contains("\"id\": \"" + id + "\"", LoggedSince("getAllLists:Response"));
    }

    [Fact]
    public void FmDependentsIsSetAndReadBack()
    {
        Upload("/", "a.txt");
        // The value holds a semicolon and quotes to show they are stored as written; item "1" is
        // the list item of a.txt, the only file uploaded.
        SharePointOperstions.updateListIemFMDependant(siteid, token, "b.txt;\"c.txt\"", "1");
        var item = JObject.Parse(SharePointOperstions.getListIemFMDependant(siteid, token, "1"));
        Assert.Equal("b.txt;\"c.txt\"", (string)item["fields"]["fmDependents"]);
        Assert.Equal("a.txt", (string)item["fields"]["LinkFilenameNoMenu"]);
    }

    [Fact]
    public void GetUserFileCheckOutLogsWhoCheckedTheFileOut()
    {
        string path = Upload("/Folder A", "a.txt");
        string url = "/sites/team/Shared Documents/Folder A/a.txt";
        SharePointOperstions.getUserFileCheckOut(standIn.SiteUrl, url, token);
        // Before the check-out the logged response must not name the user; after it, at 259, it
        // must.
        Assert.DoesNotContain("adele@example.com", LoggedSince("getUserFileCheckOut:Response"));
        SharePointOperstions.checkOut(driveid, siteid, path, token);
        SharePointOperstions.getUserFileCheckOut(standIn.SiteUrl, url, token);
        Assert.Contains("adele@example.com", LoggedSince("getUserFileCheckOut:Response"));
    }
}

public class PagedListTests : StandInTests
{
    /// <summary>
    /// A page size of 2 means five files need three pages, so all five printed shows that later
    /// pages are fetched.
    /// </summary>
    public PagedListTests() : base(2) { }

    [Fact]
    public void EveryDocumentIsPrintedAcrossPages()
    {
        foreach (string name in new[] { "a.txt", "b.txt", "c.txt", "d.txt", "e.txt" })
            Upload("/", name);
        var output = new StringWriter();
        var console = Console.Out;
        // getAllDocumentFromAList prints to the console, so output is captured, and Console.Out is
        // restored in finally even if the call throws.
        Console.SetOut(output);
        try
        {
            SharePointOperstions.getAllDocumentFromAList(SharePointOperstions.getDocumentListId(token, siteid), token, siteid);
        }
        finally
        {
            Console.SetOut(console);
        }
        foreach (string name in new[] { "a.txt", "b.txt", "c.txt", "d.txt", "e.txt" })
            Assert.Contains("DocumentName" + name, output.ToString());
    }
}
