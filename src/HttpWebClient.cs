using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sends HTTP requests to the host at <see cref="url"/> and reports each answer as a <see cref="HttpWebRequestResponse"/>.
/// Requests run as coroutines on this component, so callbacks are invoked on the main thread during a frame.
/// </summary>
public class HttpWebClient : MonoBehaviour
{
	public enum ERequestType
	{
		GET,
		PUT,
		POST,
		DELETE
	}

	/// <summary>
	/// Whether a request should be routed to the browser proxy.  There is no browser proxy outside a web player, so requests
	/// are always sent directly.
	/// </summary>
	public enum EUseProxy
	{
		False,
		True
	}

	/// <summary>
	/// Base url of the host; the partial url of each request is appended to it.
	/// </summary>
	public string url;

	/// <summary>
	/// Starts a request to <see cref="url"/> + <paramref name="requestUrl"/>.  Status codes below 400 (including 304 Not Modified)
	/// go to <paramref name="successCallback"/>; error status codes and network errors go to <paramref name="failureCallback"/>.
	/// </summary>
	/// <param name="partialUrl">The unformatted resource url, used to name the resource in log messages.</param>
	public void MakeRequest(ERequestType requestType, string requestUrl, string partialUrl, string contentType, string data, DateTime? ifModifiedSinceTime, EUseProxy useProxy, Action<HttpWebRequestResponse> successCallback, Action<HttpWebRequestResponse> failureCallback)
	{
		StartCoroutine(SendRequest(requestType, url + requestUrl, partialUrl, contentType, data, ifModifiedSinceTime, successCallback, failureCallback));
	}

	private IEnumerator SendRequest(ERequestType requestType, string fullUrl, string partialUrl, string contentType, string data, DateTime? ifModifiedSinceTime, Action<HttpWebRequestResponse> successCallback, Action<HttpWebRequestResponse> failureCallback)
	{
		UnityWebRequest webRequest = new UnityWebRequest(fullUrl, requestType.ToString(), new DownloadHandlerBuffer(), null);
		if (data != null)
		{
			webRequest.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(data)) { contentType = contentType };
		}
		webRequest.SetRequestHeader("Accept", contentType);
		if (ifModifiedSinceTime != null)
		{
			webRequest.SetRequestHeader("If-Modified-Since", ifModifiedSinceTime.Value.ToString("R", CultureInfo.InvariantCulture));
		}

		yield return webRequest.SendWebRequest();

		HttpWebRequestResponse response;
		if (webRequest.responseCode == 0)
		{
			// No status code was obtained, so only the error is known.
			response = new HttpWebRequestResponse(webRequest.error ?? "No response");
		}
		else
		{
			HttpStatusCode statusCode = (HttpStatusCode)webRequest.responseCode;
			response = new HttpWebRequestResponse(statusCode, webRequest.downloadHandler.text ?? string.Empty, webRequest.responseCode >= 400 ? webRequest.error : null);
		}
		webRequest.Dispose();

		if (response.StatusCode == null || (int)response.StatusCode.Value >= 400)
		{
			Debug.LogWarning("HTTP " + requestType + " " + partialUrl + " failed: " + response.DebugMessage);
			if (failureCallback != null)
			{
				failureCallback(response);
			}
		}
		else if (successCallback != null)
		{
			successCallback(response);
		}
	}
}
