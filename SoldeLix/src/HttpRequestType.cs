/*
 * Names four HTTP request methods: GET, POST, PUT and DELETE.
 */
namespace SoldeLix
{
    public enum HttpRequestType
    {
         /// <summary>
         /// As the first member, RT_GET is zero and the default value.
         /// </summary>
         RT_GET,
         RT_POST,
         RT_PUT,
         RT_DELETE,
    }
}
