// A small working replacement for the HttpHelpers library (no package of that name is served):
// only the members that CrestronHomeHttpClient calls.
using HttpHelpers.Models;
using HttpRequestOptions = HttpHelpers.Models.HttpRequestOptions;

namespace HttpHelpers.Interfaces;

public interface IHttpClientService
{
    Task<HttpResponseWrapper<T>> GetAsync<T>(string endpoint, HttpRequestOptions options);
}
