/*
 * Holds login values as m_-prefixed properties plus Cookiedomain. All setters are public, so a
 * JSON deserializer can fill it, and the class itself is internal to the assembly.
 */
namespace zenteVia
{
    class loginInfoJsonString
    {        
        public string m_username { get; set; }        
        public string m_firstname { get; set; }
        public string m_lastname { get; set; }        
        public string m_rowId { get; set; }        
        public string m_aliasName { get; set; }       
        public string Cookiedomain { get; set; }        
        public string m_statusDescription { get; set; }        
        public bool m_isLoggedIn { get; set; }
    }
}
