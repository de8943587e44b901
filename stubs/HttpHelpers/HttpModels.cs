// A small working replacement for the HttpHelpers library (no package of that name is served):
// only the members that CrestronHomeHttpClient calls.
using System.Net;

namespace HttpHelpers.Models;

public class HttpRequestOptions
{
    public Dictionary<string, string> Headers { get; set; }

    /// <summary>
    /// Awaited when the server answers 401; when it answers true the request is sent once more
    /// </summary>
    public Func<HttpResponseMessage, Task<bool>> OnUnauthorized { get; set; }
}

public class HttpResponseWrapper<T>
{
    public HttpStatusCode StatusCode { get; set; }
    public bool IsSuccess { get; set; }
    public string RawContent { get; set; }
    public string ErrorMessage { get; set; }
}
