/*
 * The three HTTP verbs a request can use: GET, POST, DELETE.
 */
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}
