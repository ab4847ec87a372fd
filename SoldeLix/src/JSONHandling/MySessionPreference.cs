using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using SoldeLix;

namespace SoldeLix.JSONHandling
{
    #region jsonStructureDefinitionToSetMousePref

    /// <summary>
    /// This structure defintion is based on the structure to set the preference 
    /// in the 3DEXPERIENCE Session service preference.
    /// the class members/properties are decorated with data contract attributes
    /// to link up with the syntax of the JSON that needs to be set
    /// </summary>
    [DataContract]
    public class MySessionPreference
    {
        /// <summary>
        /// DataContractJsonSerializer reads through these names; JavaScriptSerializer goes by the
        /// property names, so the two must stay identical.
        /// </summary>
        [DataMember(Name = "repositories")]
        public MSRepository[] repositories { get; set; }
    }

    [DataContract]
    public class MSRepository
    {
        [DataMember(Name = "name")]
        public string name { get; set; }
        [DataMember(Name = "preferences")]
        public MSPreference[] preferences { get; set; }

    }

    [DataContract]
    public class MSPreference
    {
        [DataMember(Name = "name")]
        public string name { get; set; }
        [DataMember(Name = "value")]
        public string value { get; set; }
        [DataMember(Name = "locked")]
        public bool locked { get; set; }
        /// <summary>
        /// The reply may mark a lock through either "locked" or "lockState"; the reader accepts
        /// both.
        /// </summary>
        [DataMember(Name = "lockState")]
        public bool lockState { get; set; }
        [DataMember(Name = "datatype")]
        public string datatype { get; set; }
    }
    #endregion

}
