/*
 * Checks static helpers of SharePointOperstions that need no server. These cover matching a URL's
 * path against known child sites, turning XML into nested dictionaries, and serializing an object
 * to XML. The assembly attribute turns off parallel runs for every test class. This matters
 * because the StandInTests classes overwrite static settings such as Logger.logFile and
 * Globals.filename.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using WindowsFormsApplication1;
using WindowsFormsApplication1.Beans;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HelperTests
{
    [Fact]
    public void GetPathsPicksTheDeepestKnownSite()
    {
        var paths = new List<string>();
        // GetPaths fills the list passed in rather than returning one; doesExistinArray then
        // compares those paths with each site's webUrl.
        SharePointOperstions.GetPaths(SharePointOperstions.getPathOfAURI("https://host/sites/team/sub/Shared Documents/a.txt"), paths);
        var sites = new[]
        {
            new ChildSitesDetails { id = "team", webUrl = "https://host/sites/team" },
            new ChildSitesDetails { id = "sub", webUrl = "https://host/sites/team/sub" },
        };
        // Both sites match a prefix of the URL, and the deeper one, "sub", is the one returned; a
        // site on an unrelated path gives null.
        Assert.Equal("sub", SharePointOperstions.doesExistinArray(sites, paths));
        Assert.Null(SharePointOperstions.doesExistinArray(new[] { new ChildSitesDetails { id = "x", webUrl = "https://host/sites/other" } }, paths));
    }

    [Fact]
    public void GetXmlDataNestsElementsAndKeepsAttributes()
    {
        // Attributes become keys of the element's dictionary, and child elements go as a list
        // under "_value". Element text also goes under "_value", while an element with neither
        // gets no "_value" key.
        var data = SharePointOperstions.GetXmlData(XElement.Parse("<folder name=\"A\"><file>a.txt</file><empty /></folder>"));
        var folder = (Dictionary<string, object>)data["folder"];
        Assert.Equal("A", folder["name"]);
        var children = ((IEnumerable<Dictionary<string, object>>)folder["_value"]).ToList();
        Assert.Equal("a.txt", ((Dictionary<string, object>)children[0]["file"])["_value"]);
        Assert.False(((Dictionary<string, object>)children[1]["empty"]).ContainsKey("_value"));
    }

    [Fact]
    public void ToXMLSerializesAnObject()
    {
        string xml = SharePointOperstions.ToXML(new Publication { level = "checkout", versionId = "2.0" });
        Assert.Equal("checkout", XElement.Parse(xml).Element("level").Value);
    }
}
