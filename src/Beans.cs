/*
 * Plain property classes that Newtonsoft.Json fills from JSON, or writes to it, by matching
 * property names to keys. Wrappers with a value array mirror Graph's collection answers, and the
 * BulkRequest and BulkResponse classes shape the bodies of a $batch call. Child and
 * ParentReferenceDetails compare by id alone, so they can key dictionaries or be de-duplicated.
 * The other classes keep reference equality.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

// The shapes of the Graph answers that SharePointOperstions reads, and of the values it hands back.
namespace WindowsFormsApplication1.Beans
{
    public class SiteRoot
    {
        public string id { get; set; }
        public string webUrl { get; set; }
        public UserDetail userdetails { get; set; }
    }

    public class ChildSitesDetails
    {
        public string id { get; set; }
        public string webUrl { get; set; }
    }

    public class Lists
    {
        public ListDetail[] value { get; set; }
    }

    public class ListDetail
    {
        public string id { get; set; }
        public string displayName { get; set; }
    }

    public class ListResponse
    {
        public ListDetailResponse[] value { get; set; }
    }

    public class ListDetailResponse
    {
        public ListFields fields { get; set; }
    }

    public class ListFields
    {
        public string LinkFilenameNoMenu { get; set; }
    }

    public class Drives
    {
        public Drive[] value { get; set; }
    }

    public class Drive
    {
        public string id { get; set; }
        public string name { get; set; }
        public string webUrl { get; set; }
    }

    public class Children
    {
        public Child[] value { get; set; }
    }

    public class Child
    {
        public string id { get; set; }
        public string name { get; set; }
        public string webUrl { get; set; }
        /// <summary>
        /// The key starts with @, which no C# name can, so this attribute maps it; without it the
        /// property would stay null.
        /// </summary>
        [JsonProperty("@microsoft.graph.downloadUrl")]
        public string downloadUrl { get; set; }
        /// <summary>
        /// Only presence matters: folder is non-null when the JSON carries a folder object, even an
        /// empty one or one with unknown members, and null otherwise.
        /// </summary>
        public FolderFacet folder { get; set; }
        public FileFacet file { get; set; }
        public ParentReferenceDetails parentReference { get; set; }
        public string serverRelativeURL { get; set; }
        public string folderPath { get; set; }
        public string contentType { get; set; }
        public bool isFile { get; set; }
        public bool isCheckedOut { get; set; }
        public string CheckedOutVersion { get; set; }
        public string isCheckedOutByUserId { get; set; }
        public Versions versions { get; set; }
        public Version lastVersion { get; set; }
        public Version checkedOutVersion { get; set; }

        /// <summary>
        /// Two Child values are equal when their ids match, whatever their other properties hold;
        /// two with null ids also count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Child && ((Child)obj).id == id;
        }

        public override int GetHashCode()
        {
            // Matches Equals: equal ids give equal hashes, and a null id hashes to 0.
            return id == null ? 0 : id.GetHashCode();
        }
    }

    public class FolderFacet
    {
    }

    public class FileFacet
    {
        public string filename { get; set; }
    }

    public class ParentReferenceDetails
    {
        public string id { get; set; }
        public string path { get; set; }

        /// <summary>
        /// Equality by id lets a newly deserialized parentReference find the list stored under an
        /// earlier one with the same id in ClientContextStatic.folders, whatever its path.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ParentReferenceDetails && ((ParentReferenceDetails)obj).id == id;
        }

        public override int GetHashCode()
        {
            return id == null ? 0 : id.GetHashCode();
        }
    }

    public class PassValueChild
    {
        public string Key { get; set; }
        public Child[] Value { get; set; }
    }

    public class Publication
    {
        public string level { get; set; }
        public string versionId { get; set; }
    }

    public class PublicationBean
    {
        public Publication publication { get; set; }
    }

    public class Versions
    {
        public Version[] value { get; set; }
    }

    public class Version
    {
        public string id { get; set; }
        public IdentitySet lastModifiedBy { get; set; }
    }

    public class IdentitySet
    {
        public Identity user { get; set; }
    }

    public class Identity
    {
        public string id { get; set; }
    }

    public class BulkRequestPOJO
    {
        /// <summary>
        /// GET is the only request type; getRequestType returns its enum name, "GET", for the
        /// method field.
        /// </summary>
        public enum RequestTypes { GET }

        public string id { get; set; }
        public string method { get; set; }
        public string url { get; set; }
        /// <summary>
        /// Has the same shape as SharePointContextUser.AddHeaderValusJSON returns.
        /// </summary>
        public Dictionary<string, string> headers { get; set; }

        public static string getRequestType(RequestTypes type)
        {
            return type.ToString();
        }
    }

    public class BulkRequestPOJOList
    {
        public BulkRequestPOJO[] requests { get; set; }
    }

    public class BulkResponsePOJO
    {
        public string id { get; set; }
        /// <summary>
        /// Deserialized as object, nested JSON objects and arrays arrive as Json.NET tokens rather
        /// than as Beans classes.
        /// </summary>
        public Dictionary<string, object> body { get; set; }
    }

    public class BulkResponsePOJOList
    {
        public BulkResponsePOJO[] responses { get; set; }
    }

    public class UserDetail
    {
        public string id { get; set; }
        public string displayName { get; set; }
        public string email { get; set; }
    }
}
