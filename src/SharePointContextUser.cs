/*
 * Builds the RestSharp requests and clients used for Graph calls. Login makes a client on
 * Globals.SHAREPOINTSITEAPI that deserializes JSON with Utils.SharePointJsonDeserializer and
 * authenticates with the bearer token. AddHeaderValus stamps the same token and JSON headers on a
 * single request.
 */
using System.Collections.Generic;
using RestSharp;
using RestSharp.Authenticators;
using WindowsFormsApplication1;

namespace SharePointPOC.Controllers
{
    public class SharePointContextUser
    {
        public static RestRequest AddHeaderValus(RestRequest request, string token)
        {
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Content-Type", "application/json");
            return request;
        }

        // The headers of one entry of a $batch request.
        public static Dictionary<string, string> AddHeaderValusJSON(string token)
        {
            return new Dictionary<string, string> { { "Authorization", "Bearer " + token }, { "Content-Type", "application/json" } };
        }

        public static RestClient Login(string token)
        {
            // The base URL is read at each call, so a change to Globals.SHAREPOINTSITEAPI affects
            // only clients made afterwards.
            var client = new RestClient(Globals.SHAREPOINTSITEAPI);
            client.AddHandler("application/json", new Utils.SharePointJsonDeserializer());
            client.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(token, "Bearer");
            return client;
        }

        public static RestClient Login2(string token)
        {
            // Returns exactly what Login returns.
            return Login(token);
        }
    }
}
