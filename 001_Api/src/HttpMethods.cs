/// <summary>
/// HTTP method of an ApiHelper request.
/// </summary>
public enum HttpMethods
{
    POST,
    GET
}
