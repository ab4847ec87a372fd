using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using System.Security.Policy;
using System.Web.Script.Serialization;
using SoldeLix;

namespace SoldeLix.JSONHandling
{
    /// <summary>
    /// Class to handle Json 
    /// </summary>
    public class JSONUtils
    {
        /// <summary>
        /// Function to return the serivice url mentioned in the demarshaled Json content fetched
        /// </summary>
        /// <param name="jsonContent"></param>
        /// <param name="tenantId"></param>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static string  GetServiceUrlfromJOSNContent(string jsonContent, string tenantId, string serviceName)
        {
            // Stays empty unless every lookup level succeeds, so callers get an empty string
            // rather than null on any miss.
            string url = string.Empty;

            try
            {
                // All three inputs must be non-empty. The log below fires only for empty inputs; a
                // tenant, service or "url" key that is not found returns empty without logging.
                if (!string.IsNullOrEmpty(jsonContent) && !string.IsNullOrEmpty(tenantId) && !string.IsNullOrEmpty(serviceName))
                {

                    // create serializer and parse the json
                    JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

                    // DeserializeObject gives a Dictionary for a JSON object and an object[] for
                    // an array. Any other root, such as an array or a bare string, makes this null
                    // and the method returns empty.
                    Dictionary<string, object> jsonContentDict = jsSerializer.DeserializeObject(jsonContent) as Dictionary<string, object>;

                    // find dictionary for the requested tenantId
                    object tenantVal;
                    // The expected shape is { tenantId: { serviceName: { "url": "..." } } }, with
                    // keys matched case-sensitively.
                    if (jsonContentDict != null && jsonContentDict.TryGetValue(tenantId, out tenantVal))
                    {
                        Dictionary<string, object> tenantDictionary = tenantVal as Dictionary<string, object>;

                        // find dictionary for the requested service name from the tenant dictionary
                        object matchedService;
                        if (tenantDictionary != null && tenantDictionary.TryGetValue(serviceName, out matchedService))
                        {
                            Dictionary<string, object> matchDictionary =
                               matchedService as Dictionary<string, object>;

                            // find the url in the service dictionary
                            object matchedServiceUrl;
                            if (matchDictionary != null && matchDictionary.TryGetValue("url", out matchedServiceUrl))
                            {
                                // A non-string "url", such as a number or an object, is treated as
                                // absent.
                                string urlString = matchedServiceUrl as string;
                                if (urlString != null)
                                {
                                    url = urlString;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Logger.Log("Requested " + serviceName + " url not found", 0u);
                }
            }
            catch
            {
                // Malformed JSON throws inside the parser; it is swallowed here and the empty url
                // is returned.
                Logger.Log("Exception in GetServiceUrlfromJOSNString", 0u);
            }

            return url;
        }

        /// <summary>
        /// Parse the jsonContent and return the desired mouse preference based on the current value
        /// </summary>
        /// <param name="jsonContent"></param>
        /// <param name="mousePref"></param>
        /// <param name="isLocked"></param>
        public static void GetMousePreferenceFromJSONString(string jsonContent, out string mousePref, out bool isLocked)
        {
            // Outputs are preset so every early return leaves them at empty and unlocked.
            mousePref = string.Empty;
            isLocked = false;

            if (string.IsNullOrEmpty (jsonContent))
            {
                return;
            }

            //parse the json string and serialize to the predefined json structure
            DataContractJsonSerializer dcjSerializer = new DataContractJsonSerializer(typeof(MySessionPreference));
            // The bytes are UTF-16LE. DataContractJsonSerializer detects this encoding itself, so
            // the JSON reads the same as UTF-8 input would.
            MemoryStream mStream = new MemoryStream(Encoding.Unicode.GetBytes(jsonContent));

            // read the json string into the json object defined by our structure
            MySessionPreference customObj = dcjSerializer.ReadObject(mStream) as MySessionPreference;

            // parse the json object, find the preference and locking status
            if (customObj != null &&  customObj.repositories?.Count() > 0)
            {
                // Only the first repository and its first preference are read; any later entries
                // are ignored.
                if (customObj.repositories[0].preferences?.Count() > 0)
                {
                    // there will be single preference
                    MSPreference preference = customObj.repositories[0].preferences[0];
                    mousePref = preference.value;
                    // Members missing from the JSON stay false, so the setting counts as locked if
                    // either "locked" or "lockState" is true.
                    isLocked = (preference.locked || preference.lockState);
                }
            }             
        }

        /// <summary>
        /// Create and return the Json string to set mouse preference 
        /// </summary>
        /// <param name="mousePref"></param>
        /// <returns></returns>
        public static string GetJSONStringToSetMousePref (string mousePref)
        {
            // create preference
            MSPreference preference = new MSPreference();
            // These names and the datatype make up the stored preference's identity; the reader
            // above relies only on this nesting, not on the names.
            preference.name = "SWNavigationMode";
            preference.value = mousePref;
            preference.locked = false;
            preference.datatype = "enum";

            //create repository
            MSRepository repository = new MSRepository();
            repository.name = "VisualizationRepository";
            repository.preferences = new MSPreference[] { preference };

            // create session preference -> repository -> preference structure
            MySessionPreference sessionPreference = new MySessionPreference();
            sessionPreference.repositories = new MSRepository[] { repository };

            //create the json with the javascript seiraliser and return the json as string
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // JavaScriptSerializer ignores the DataMember names and writes the property names. The
            // output keys match only because each property is named exactly like its DataMember.
            // lockState is also written, as false.
            string serializedJSON = serializer.Serialize(sessionPreference);

            return serializedJSON;
        }

        /// <summary>
        /// From CSRF error response returned as Json, extract the url to redirect
        /// </summary>
        /// <param name="responseJSON"></param>
        public static string ExtractRedirectUrl(string responseJSON)
        {
            if (!string.IsNullOrEmpty (responseJSON))
            {
                try
                {
                    // create serializer and parse the json
                    JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

                    Dictionary<string, object> jsonContentDict = jsSerializer.DeserializeObject(responseJSON) as Dictionary<string, object>;

                    // find the redirect url
                    object redirectUrl;
                    // Only a string value is returned; a missing key, a non-string value or a
                    // parse failure all yield empty.
                    if (jsonContentDict != null && jsonContentDict.TryGetValue("x3ds_service_redirect_url", out redirectUrl))
                    {
                        string urlString = redirectUrl as string;
                        if (urlString != null)
                        {
                            return urlString;
                        }
                    }
                }
                catch
                {
                    Logger.Log("\nException in ExtractRedirectUrl", 0u);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Function to return the boolean value sharebylink in the json content
        /// </summary>
        /// <param name="responseJSON"></param>
        /// <returns></returns>
        public static bool GetShareByLinkValue(string responseJSON)
        {
            if (!string.IsNullOrEmpty(responseJSON))
            {
                try
                {
                    // create serializer and parse the json
                    JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

                    Dictionary<string, object> jsonContentDict = jsSerializer.DeserializeObject(responseJSON) as Dictionary<string, object>;

                    // find the sharebylink value
                    object shareByLink;
                    // The flag must arrive as the JSON string "true". A JSON boolean true
                    // deserializes to bool, fails the string cast and yields false.
                    if (jsonContentDict != null && jsonContentDict.TryGetValue("sharebylink", out shareByLink))
                    {
                        string shareByLinkString = shareByLink as string;
                        if (shareByLinkString != null)
                        {
                            // CompareTo is culture-sensitive, but for "true" it still matches only
                            // that exact lowercase text.
                            return shareByLinkString.CompareTo("true") == 0;
                        }
                    }
                }
                catch
                {
                    Logger.Log("\nException in GetShareByLinkValue", 0u);
                }
            }

            return false;
        }



        /// <summary>
        /// Function to return the 3D Drive folder data
        /// </summary>
        public static bool Get3DDriveFolderContentValue(string responseJSON, ref List<string> titles, ref List<string> types, ref List<string> ids)
        {
            if (!string.IsNullOrEmpty(responseJSON))
            {
                try
                {
                    // create serializer and parse the json
                    JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

                    Dictionary<string, object> jsonContentDict = jsSerializer.DeserializeObject(responseJSON) as Dictionary<string, object>;

                    // find the folder items
                    object items;
                    // A missing "items", a non-array "items" or an empty array returns false with
                    // the lists unchanged.
                    if (jsonContentDict != null && jsonContentDict.TryGetValue("items", out items))
                    {
                        object[] objects = items as object[];

                        if (objects != null && objects.Length > 0)
                        {
                            // Each element is cast to a dictionary. A non-object element throws,
                            // which is caught below, returns false and leaves the entries added so
                            // far in the lists.
                            foreach(Dictionary<string, object> item in objects)
                            {
                                object title;
                                // A missing or non-string field adds null rather than being
                                // skipped, so titles[i], types[i] and ids[i] always describe the
                                // same item.
                                item.TryGetValue("title", out title);
                                // The lists are appended to, never cleared; a caller reusing them
                                // keeps earlier results ahead of these.
                                titles.Add(title as string);

                                object type;
                                item.TryGetValue("type", out type);
                                types.Add(type  as string);

                                object id;
                                item.TryGetValue("id", out id);
                                ids.Add(id as string);
                            }

                            return true;
                        }
                    }
                }
                catch
                {
                    Logger.Log("\nException in GetFolderContentValue", 0u);
                }
            }

            return false;
        }


        /// <summary>
        /// Function to return the id from JSON, sent to this module as part of 3ds download response
        /// </summary>
        public static string GetId(string responseJSON)
        {
            if (!string.IsNullOrEmpty(responseJSON))
            {
                try
                {
                    // create serializer and parse the json
                    JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

                    Dictionary<string, object> jsonContentDict = jsSerializer.DeserializeObject(responseJSON) as Dictionary<string, object>;

                    // find the id
                    object idVal;
                    if (jsonContentDict != null && jsonContentDict.TryGetValue("id", out idVal))
                    {
                        // Only a string id is returned; a numeric JSON id yields empty.
                        string id = idVal as string;
                        if(id != null)
                        {
                            return id;
                        }
                    }
                }
                catch
                {
                    Logger.Log("\nException in GetFolderContentValue", 0u);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Function to return the job ticket. actionurl
        /// </summary>
        public static void GetJobTicket(string responseJSON, ref string ticket, ref string jobTicket, ref string actionUrl)
        {
            if (!string.IsNullOrEmpty(responseJSON))
            {
                try
                {
                    // create serializer and parse the json
                    JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

                    Dictionary<string, object> jsonContentDict = jsSerializer.DeserializeObject(responseJSON) as Dictionary<string, object>;

                    // find the ticket, job ticket and action url
                    object ticketVal;
                    object jobTicketVal;
                    object actionUrlVal;

                    // All three keys must be present and be strings, or none of the ref values is
                    // changed. This keeps ticket, job ticket and action url from a single reply.
                    if (
                        jsonContentDict != null &&
                        jsonContentDict.TryGetValue("ticket", out ticketVal) &&
                        ticketVal is string && 
                        jsonContentDict.TryGetValue("jobticket", out jobTicketVal) &&
                        jobTicketVal is string && 
                        jsonContentDict.TryGetValue("actionurl", out actionUrlVal) &&
                        actionUrlVal is string)
                    {
                        ticket = ticketVal as string;
                        jobTicket = jobTicketVal as string;
                        actionUrl = actionUrlVal as string;
                    }
                }
                catch
                {
                    Logger.Log("\nException in GetFolderContentValue", 0u);
                }
            }
        }

    }

}
