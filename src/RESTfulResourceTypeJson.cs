using System;
using UnityEngine;

/// <summary>
/// Type of all REST resource types that are known to understand Json.
/// </summary>
public class RESTfulResourceTypeJson : RESTfulResourceType
{
	/// <summary>
	/// Constructor for <see cref="RESTfulResourceTypeJson"/>.
	/// </summary>
	/// <param name="webClient"><see cref="HttpWebClient"/> used to read from host.</param>
	/// <param name="partialResourceUrl">Partial url of the resource - This path is used to extend the url of the <see cref="HttpWebClient"/>.</param>
	/// <param name="refreshPeriod">The period in minutes to await before refreshing.  0 would designate that the resource is not intended to be cached.</param>
	public RESTfulResourceTypeJson(HttpWebClient webClient, string partialResourceUrl, double refreshPeriod) : base(webClient, partialResourceUrl, refreshPeriod)
	{
	}

    /// <summary>
    /// Invokes PUT on the remote resource.  HTTP PUT is defined as to how a POST would operate if we were requesting to create
    /// a resource as a "representation" of an existing resource - PUT essentially creates a whole copy.
    /// </summary>
    /// <param name="createData">The data to PUT to the remote resource, to be interpreted by the target host server based on MIME type.</param>
	/// <param name="resourceParameters">When the resource type was created, if parameters were supplied describing number wildcards
	/// then the caller must supply the list of parameters in-order they appear in the <see cref="RESTfulResourceType"/>.</param>
	/// <param name="successCallback">Called when the request successfully completed.</param>
	/// <param name="failureCallback">Called when the request failed to complete or when an error was returned.</param>
	/// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.  Default
	/// is <see cref="HttpWebClient.EUseProxy.False"/> to specify that this request should the default browser web stack.</param>
	public override void Put(string createData, string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False)
	{
		// PUT sends a body and no If-Modified-Since time.
		MakeRequest(HttpWebClient.ERequestType.PUT, createData, null, resourceParameters, successCallback, failureCallback, useProxy);
	}

	/// <summary>
	/// Initiates HTTP GET on the remote resource.
	/// </summary>
	/// <param name="ifModifiedSinceTime">Resource will only be fetched if the web host reports that it has been modified since the supplied time.</param>
	/// <param name="resourceParameters">When the resource type was created, if parameters were supplied describing number wildcards
	/// then the caller must supply the list of parameters in-order they appear in the <see cref="RESTfulResourceType"/> url.  Substitution
	/// will be performed using <see cref="string.Format(IFormatProvider, string , params object[])"/>.</param>
	/// <param name="successCallback">Called when the request successfully completed.</param>
	/// <param name="failureCallback">Called when the request failed to complete or when an error was returned.</param>
	/// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.  Default
	/// is <see cref="HttpWebClient.EUseProxy.False"/> to specify that this request should the default browser web stack.</param>
	public override void Get(DateTime? ifModifiedSinceTime, string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False)
	{
		// Only GET forwards ifModifiedSinceTime; when the client passes null, there is no
		// condition and the resource is fetched unconditionally.
		MakeRequest(HttpWebClient.ERequestType.GET, null, ifModifiedSinceTime, resourceParameters, successCallback, failureCallback, useProxy);
	}

	/// <summary>
	/// Invoked HTTP POST on the remote resource.  Post is typically used to issue changes to existing HTTP resources.  The data payload
	/// is specific to the REST resource type & host web service.  The resources url should be considered the primary identifier
	/// in how a resource is distinguished.  POST must not be idemnpotent, indicating that a POST could modify state on the backend
	/// server (webservice) storage server (database.)
	/// </summary>
	/// <param name="modifyData">The data to POST to the remote resource, to be interpreted by the target host server based on MIME type.</param>
	/// <param name="resourceParameters">When the resource type was created, if parameters were supplied describing number wildcards
	/// then the caller must supply the list of parameters in-order they appear in the <see cref="RESTfulResourceType"/>.</param>
	/// <param name="successCallback">Called when the request successfully completed.</param>
	/// <param name="failureCallback">Called when the request failed to complete or when an error was returned.</param>
	/// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.  Default
	/// is <see cref="HttpWebClient.EUseProxy.False"/> to specify that this request should the default browser web stack.</param>
	public override void Post(string modifyData, string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False)
	{
		// POST carries a body and no conditional time, the same as PUT.
		MakeRequest(HttpWebClient.ERequestType.POST, modifyData, null, resourceParameters, successCallback, failureCallback, useProxy);
	}

	/// <summary>
	/// Invokes DELETE on the remote resource.  HTTP DELETE is defined as a request from a client that asks the server to delete the
	/// resource identified by the request uri.
	/// </summary>
	/// <param name="resourceParameters">When the resource type was created, if parameters were supplied describing number wildcards
	/// then the caller must supply the list of parameters in-order they appear in the <see cref="RESTfulResourceType"/>.</param>
	/// <param name="successCallback">Called when the request successfully completed.</param>
	/// <param name="failureCallback">Called when the request failed to complete or when an error was returned.</param>
	/// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.  Default
	/// is <see cref="HttpWebClient.EUseProxy.False"/> to specify that this request should the default browser web stack.</param>
	public override void Delete(string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False)
	{
		// DELETE sends neither a body nor a conditional time.
		MakeRequest(HttpWebClient.ERequestType.DELETE, null, null, resourceParameters, successCallback, failureCallback, useProxy);
	}

    /// <summary>
    /// Routes a Json request through the <see cref="HttpWebClient"/>.
    /// </summary>
    /// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.</param>
    private void MakeRequest(HttpWebClient.ERequestType requestType, string data, DateTime? ifModifiedSinceTime, string[] resourceParameters, Action<HttpWebRequestResponse> successCallback, Action<HttpWebRequestResponse> failureCallback, HttpWebClient.EUseProxy useProxy)
    {
        // When no parameters are passed, the template is used as it is, so a template that
        // contains placeholders is sent with the braces still in it.
        string url = partialResourceUrl;
        if (resourceParameters != null)
        {
            // Each placeholder is filled by position, for example "users/{0}/items/{1}" with
            // ["7","3"] becomes "users/7/items/3"; if a template needs more parameters than were
            // given, string.Format throws a FormatException.
            url = string.Format(partialResourceUrl, resourceParameters);
        }

        Debug.LogFormat("REST JSON {0} - Address: {1}{2}", requestType.ToString(), url, (data != null) ? " - Payload: " + data : string.Empty);
        // The unformatted template is passed along as well as the final url, separately from it.
        webClient.MakeRequest(requestType, url, partialResourceUrl, "application/json", data, ifModifiedSinceTime, useProxy, successCallback, failureCallback);
    }
}
