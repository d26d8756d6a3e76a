using System;
using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using RestSharp;
using SharePointPOC.Controllers;
using WindowsFormsApplication1;

namespace SharePointOnlineConnector
{
    public class Oauth
    {
        public class CodeGrantOauth
        {
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
        }
    }

    public class AuthToken
    {
        // The sign-in authority, its tenant included, and the application registered with it.
        public static string Authority = "https://login.microsoftonline.com/common";
        public static string ClientId = "";
        public static string RedirectUri = "http://localhost";

        // With no refresh token, runs the OAuth 2 authorization-code grant for the resource: the
        // authorize endpoint (where the person signs in) redirects back with a code, traded at the
        // token endpoint. With one, trades the refresh token.
        public static Oauth.CodeGrantOauth GetOauthTokens(string refreshToken, string resource)
        {
            var client = new RestClient(Authority) { FollowRedirects = false };
            var request = new RestRequest("oauth2/token", Method.POST);
            request.AddParameter("client_id", ClientId);
            request.AddParameter("resource", resource);
            if (string.IsNullOrEmpty(refreshToken))
            {
                var authorize = new RestRequest("oauth2/authorize", Method.GET);
                authorize.AddParameter("response_type", "code");
                authorize.AddParameter("client_id", ClientId);
                authorize.AddParameter("redirect_uri", RedirectUri);
                authorize.AddParameter("resource", resource);
                var redirect = client.Execute(authorize);
                Logger.WriteStringLog("GetOauthTokens:authorize " + redirect.StatusCode);
                string location = redirect.Headers.First(h => h.Name == "Location").Value.ToString();
                request.AddParameter("grant_type", "authorization_code");
                request.AddParameter("code", HttpUtility.ParseQueryString(new Uri(location).Query)["code"]);
                request.AddParameter("redirect_uri", RedirectUri);
            }
            else
            {
                request.AddParameter("grant_type", "refresh_token");
                request.AddParameter("refresh_token", refreshToken);
            }
            var response = client.Execute(request);
            Logger.WriteStringLog("GetOauthTokens:token " + response.StatusCode);
            JObject answer = JObject.Parse(response.Content);
            return new Oauth.CodeGrantOauth { AccessToken = (string)answer["access_token"], RefreshToken = (string)answer["refresh_token"] };
        }
    }

    public class LargeFileUpload
    {
        // Graph wants each chunk but the last to be a multiple of 320 KiB.
        public static int ChunkSize = 10 * 320 * 1024;

        // Uploads the file's bytes to the item through an upload session, chunk by chunk; the
        // upload is finished when it returns.
        public static void UploadFileAsync(string path, string itemId, string token, string siteid, string driveid, string pathToUpload)
        {
            string resource = string.Format("/sites/{0}/drives/{1}/items/{2}/createUploadSession", siteid, driveid, itemId);
            var request = SharePointContextUser.AddHeaderValus(new RestRequest(resource, Method.POST), token);
            var response = SharePointContextUser.Login(token).Execute(request);
            Logger.WriteStringLog("UploadFileAsync:" + pathToUpload + " " + response.Content);
            var uploadClient = new RestClient((string)JObject.Parse(response.Content)["uploadUrl"]);
            byte[] bytes = File.ReadAllBytes(path);
            for (int start = 0; start < bytes.Length; start += ChunkSize)
            {
                int length = Math.Min(ChunkSize, bytes.Length - start);
                var chunk = new RestRequest(Method.PUT);
                chunk.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, start + length - 1, bytes.Length));
                chunk.AddParameter("application/octet-stream", bytes.Skip(start).Take(length).ToArray(), ParameterType.RequestBody);
                var answer = uploadClient.Execute(chunk);
                Logger.WriteStringLog("UploadFileAsync:chunk " + start + " " + answer.StatusCode);
            }
        }
    }
}
