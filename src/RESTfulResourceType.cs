using System;
using UnityEngine;

/// <summary>
/// Base type of all REST resource types. @see <see cref="RESTfulResourceClient"/>.
/// </summary>
public abstract class RESTfulResourceType
{
	/// <summary>
	/// Constructor for <see cref="RESTfulResourceType"/>.
	/// </summary>
	/// <param name="_webClient"><see cref="HttpWebClient"/> used to read from host.</param>
	/// <param name="_partialResourceUrl">Partial url of the resource - This path is used to extend the url of the <see cref="HttpWebClient"/>.</param>
	/// <param name="_refreshPeriod">The period in minutes to await before refreshing.  Pass 0 if the resource should never be cached.</param>
	public RESTfulResourceType(HttpWebClient _webClient, string _partialResourceUrl, double _refreshPeriod)
	{
		// Both arguments are required because every request is built from this client and this
		// partial url.
		if (_webClient == null)
		{
			throw new ArgumentNullException("_webClient");
		}
		if (_partialResourceUrl == null)
		{
			throw new ArgumentNullException("_partialResourceUrl");
		}

		webClient = _webClient;
		partialResourceUrl = _partialResourceUrl;
		// The value is not checked; 0 means never cached, and any other value is the poll interval
		// in minutes.
		refreshPeriod = _refreshPeriod;
	}

	/// <summary>
	/// Gets webClient<see cref="HttpWebClient"/> assigned to this resource.
	/// </summary>
	public HttpWebClient webClient { get; private set; }

	/// <summary>
	/// Gets resource partial Url.
	/// </summary>
	public string partialResourceUrl { get; private set; }

	/// <summary>
	/// Gets refresh period in minutes.  If set to 0 this resource is not suitable for caching.
	/// </summary>
	public double refreshPeriod { get; private set; }

	/// <summary>
	/// Invokes PUT on the remote resource.  HTTP PUT is defined as to how a POST would operate if we were requesting to create
	/// a resource as a "representation" of an existing resource - PUT essentially creates a whole copy.
	/// </summary>
	/// <param name="createData">The data to PUT to the remote resource, to be interpreted by the target host server based on MIME type.</param>
	/// <param name="resourceParameters">When the resource type was created, if parameters were supplied describing number wildcards
	/// then the caller must supply the list of parameters in-order they appear in the <see cref="RESTfulResourceType"/>.  Substitution
	/// will be performed using <see cref="string.Format(IFormatProvider, string , params object[])"/>.</param>
	/// <param name="successCallback">Called when the request successfully completed.</param>
	/// <param name="failureCallback">Called when the request failed to complete or when an error was returned.</param>
	/// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.  Default
	/// is <see cref="HttpWebClient.EUseProxy.False"/> to specify that this request should the default browser web stack.</param>
	public abstract void Put(string createData, string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False);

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
	public abstract void Get(DateTime? ifModifiedSinceTime, string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False);

	/// <summary>
	/// Invoked HTTP POST on the remote resource.  Post is typically used to issue changes to existing HTTP resources.  The data payload
	/// is specific to the REST resource type & host web service.  The resources url should be considered the primary identifier
	/// in how a resource is distinguished.  POST must not be idemnpotent, indicating that a POST could modify state on the backend
	/// server (webservice) storage server (database.)
	/// </summary>
	/// <param name="modifyData">The data to POST to the remote resource, to be interpreted by the target host server based on MIME type.</param>
	/// <param name="resourceParameters">When the resource type was created, if parameters were supplied describing number wildcards
	/// then the caller must supply the list of parameters in-order they appear in the <see cref="RESTfulResourceType"/>.  Substitution
	/// will be performed using <see cref="string.Format(IFormatProvider, string , params object[])"/>.</param>
	/// <param name="successCallback">Called when the request successfully completed.</param>
	/// <param name="failureCallback">Called when the request failed to complete or when an error was returned.</param>
	/// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.  Default
	/// is <see cref="HttpWebClient.EUseProxy.False"/> to specify that this request should the default browser web stack.</param>
	public abstract void Post(string modifyData, string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False);

	/// <summary>
	/// Invokes DELETE on the remote resource.  HTTP DELETE is defined as a request from a client that asks the server to delete the
	/// resource identified by the request uri.
	/// </summary>
	/// <param name="resourceParameters">When the resource type was created, if parameters were supplied describing number wildcards
	/// then the caller must supply the list of parameters in-order they appear in the <see cref="RESTfulResourceType"/>.  Substitution
	/// will be performed using <see cref="string.Format(IFormatProvider, string , params object[])"/>.</param>
	/// <param name="successCallback">Called when the request successfully completed.</param>
	/// <param name="failureCallback">Called when the request failed to complete or when an error was returned.</param>
	/// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.  Default
	/// is <see cref="HttpWebClient.EUseProxy.False"/> to specify that this request should the default browser web stack.</param>
	public abstract void Delete(string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False);
}
