using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

/// <summary>
/// A simple mechanism for accessing web resources in a RESTful way.  The <see cref="RESTfulResourceClient"/> is an abstraction
/// layer over the <see cref="HttpWebClient"/> in order to provide a framework and convention for accessing the web in a generic
/// but effective way using the principles of the Richardson maturity model
/// in order to be able to safely determine if resources should be cached or not.  The <see cref="RESTfulResourceClient"/> is designed
/// to be used for web resources whose data can be represented as Json or Xml.
/// </summary>
[RequireComponent(typeof(HttpWebClient))]
public class RESTfulResourceClient : MonoBehaviour
{
	// Describes a given web REST resource that we can cache
	public class CachedRESTfulResource : IComparable
	{
		/// <summary>
		/// Setting lastRequestTime to DateTime.MinValue makes the resource already overdue, so the
		/// first Update after it is queued sends a request straight away.
		/// </summary>
		public CachedRESTfulResource(RESTfulResourceType _resourceType, string[] _resourceParameters = null, Action<HttpWebRequestResponse> _onChangeCallback = null, HttpWebClient.EUseProxy _useProxy = HttpWebClient.EUseProxy.False)
		{
			if (_resourceType == null)
			{
				throw new ArgumentNullException("_resourceType");
			}
			resourceType = _resourceType;
			resourceParameters = _resourceParameters;
			onChangeCallback = _onChangeCallback;
			lastRequestTime = DateTime.MinValue;
			useProxy = _useProxy;
		}

		public RESTfulResourceType resourceType { get; private set; }

		public string[] resourceParameters { get; private set; }

		public Action<HttpWebRequestResponse> onChangeCallback { get; private set; }

		public DateTime lastRequestTime { get; set; }

		public bool hadSuccessfulRequest { get; private set; }

		public HttpWebClient.EUseProxy useProxy { get; private set; }

		/// <summary>
		/// Resources are ordered by their next refresh time, which is lastRequestTime plus
		/// refreshPeriod minutes; a null argument sorts after any resource.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj == null)
			{
				return 1;
			}

			CachedRESTfulResource cachedResource = obj as CachedRESTfulResource;
			if (cachedResource != null)
			{
				// For example, a request at 12:00 with a 5 minute period gives a next refresh of
				// 12:05.
				DateTime ourNextRefresh = lastRequestTime.AddMinutes(resourceType.refreshPeriod);
				DateTime theirNextRefresh = cachedResource.lastRequestTime.AddMinutes(cachedResource.resourceType.refreshPeriod);
				if (ourNextRefresh < theirNextRefresh)
				{
					return -1;
				}
				else if (ourNextRefresh > theirNextRefresh)
				{
					return 1;
				}
				return 0;
			}
			else
			{
				throw new ArgumentException("Object is not a CachedRESTfulResource");
			}
		}
	}

	/// <summary>
	/// This list holds only resources that are waiting for their next poll; a resource with a
	/// request in flight is taken out and put back when that request finishes.
	/// </summary>
	private LinkedList<CachedRESTfulResource> cacheableResources;

	// Resources with a request in flight; only these are put back when their request finishes.
	private HashSet<CachedRESTfulResource> pendingResources = new HashSet<CachedRESTfulResource>();
	
	private HttpWebClient webClient;

	/// <summary>
	/// Removes a cached resource from being considered when looking for how to calculate next poll.
	/// </summary>
	/// <param name="resource">The resource to remove.</param>
	public void RemoveCachedResource(CachedRESTfulResource resource)
	{
		// A resource with a request in flight is not in the list, so it is also dropped from the
		// pending set and the request's callback will not add it back.
		cacheableResources.Remove(resource);
		pendingResources.Remove(resource);
	}

	/// <summary>
	/// Called by Unity when the object comes alive.  Do not override.
	/// </summary>
	private void OnEnable()
	{
		// Both fields are created here and not in Awake, so they are ready before any public
		// method is called, and re-enabling the component keeps the existing queue.
		if (cacheableResources == null)
		{
			cacheableResources = new LinkedList<CachedRESTfulResource>();
		}

		if (webClient == null)
		{
			webClient = GetComponent<HttpWebClient>();
		}
	}

	/// <summary>
	/// Constructs a <see cref="RESTfulResourceTypeJson"/> from a url describing the partial address to the <see cref="RESTfulResourceType"/>.
	/// The address is concatenated to the url of the <see cref="HttpWebClient"/> supplied to the <see cref="RESTfulResourceClient"/> component.
	/// </summary>
	/// <param name="partialUrl">Partial url to use to construct the <see cref="RESTfulResourceType"/>.</param>
	/// <returns>The newly constructed <see cref="RESTfulResourceType"/>.</returns>
	public RESTfulResourceType ConstructJsonResourceType(string partialUrl)
	{
		// A refresh period of 0 marks the type as never cached, so GetResource sends it straight
		// away instead of queueing it.
		return new RESTfulResourceTypeJson(webClient, partialUrl, 0.0);
	}

	/// <summary>
	/// Constructs a <see cref="RESTfulResourceTypeJson"/> from a url describing the partial address to the <see cref="RESTfulResourceType"/>.
	/// The address is concatenated to the url of the <see cref="HttpWebClient"/> supplied to the <see cref="RESTfulResourceClient"/> component.
	/// </summary>
	/// <param name="partialUrl">Partial url to use to construct the <see cref="RESTfulResourceType"/>.</param>
	/// <param name="cacheRefreshPeriod">The period in minutes at which the resource will be refreshed.</param>
	/// <returns>The newly constructed <see cref="RESTfulResourceType"/>.</returns>
	public RESTfulResourceType ConstructCachedJsonResourceType(string partialUrl, double cacheRefreshPeriod)
	{
		return new RESTfulResourceTypeJson(webClient, partialUrl, cacheRefreshPeriod);
	}

	/// <summary>
	/// Constructs a <see cref="RESTfulResourceTypeXml"/> from a url describing the partial address to the <see cref="RESTfulResourceType"/>.
	/// The address is concatenated to the url of the <see cref="HttpWebClient"/> supplied to the <see cref="RESTfulResourceClient"/> component.
	/// </summary>
	/// <param name="partialUrl">Partial url to use to construct the <see cref="RESTfulResourceType"/>.</param>
	/// <returns>The newly constructed <see cref="RESTfulResourceType"/>.</returns>
	public RESTfulResourceType ConstructXmlResourceType(string partialUrl)
	{
		return new RESTfulResourceTypeXml(webClient, partialUrl, 0.0);
	}

	/// <summary>
	/// Constructs a <see cref="RESTfulResourceTypeXml"/> from a url describing the partial address to the <see cref="RESTfulResourceType"/>.
	/// The address is concatenated to the url of the <see cref="HttpWebClient"/> supplied to the <see cref="RESTfulResourceClient"/> component.
	/// </summary>
	/// <param name="partialUrl">Partial url to use to construct the <see cref="RESTfulResourceType"/>.</param>
	/// <param name="cacheRefreshPeriod">The period in minutes at which the resource will be refreshed.</param>
	/// <returns>The newly constructed <see cref="RESTfulResourceType"/>.</returns>
	public RESTfulResourceType ConstructCachedXmlResourceType(string partialUrl, double cacheRefreshPeriod)
	{
		return new RESTfulResourceTypeXml(webClient, partialUrl, cacheRefreshPeriod);
	}

	/// <summary>
	/// Creates the resource described by a <see cref="RESTfulResourceTypeJson"/> or <see cref="RESTfulResourceTypeXml"/> with
	/// the desired payload.
	/// </summary>
	/// <param name="resourceType">The type of the resource to create. @see RESTfulResourceClient#ConstructJsonResourceType.</param>
	/// <param name="createData">Data to send in order to create the resource.</param>
	/// <param name="resourceParameters">When the resource type was created, if parameters were supplied describing number wildcards,
	/// then the caller must supply the list of parameters in the order they appear in the <see cref="RESTfulResourceType"/>.</param>
	/// <param name="successCallback">Callback to invoke when the resource is successfully created.</param>
	/// <param name="failureCallback">Called when resource failed to create.</param>
	/// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.  Default
	/// is <see cref="HttpWebClient.EUseProxy.False"/> to specify that this request should the default browser web stack.</param>
	public void CreateResource(RESTfulResourceType resourceType, string createData, string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False)
	{
		resourceType.Put(createData, resourceParameters, successCallback, failureCallback, useProxy);
	}

	/// <summary>
	/// Retrieves the resource described by a <see cref="RESTfulResourceTypeJson"/> or <see cref="RESTfulResourceTypeXml"/> from the server.
	/// Resource types with a non-zero refresh period are queued for polling instead.
	/// </summary>
	/// <param name="resourceType">The type of the resource to get. @see RESTfulResourceClient#ConstructJsonResourceType.</param>
	/// <param name="resourceParameters">When the resource type was created, if parameters were supplied describing number wildcards,
	/// then the caller must supply the list of parameters in the order they appear in the <see cref="RESTfulResourceType"/>.</param>
	/// <param name="successCallback">Callback to invoke when the resource has been deemed different from the provided cache,using etags,  and the resource
	/// is supplied.  Being invoked indicates that our local cache of the file is now considered dirty and we require a reload.</param>
	/// <param name="failureCallback">The callback to invoke when the resource does not change or some networking error occurs.</param>
	/// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.  Default
	/// is <see cref="HttpWebClient.EUseProxy.False"/> to specify that this request should the default browser web stack.</param>
	public void GetResource(RESTfulResourceType resourceType, string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False)
	{
		// A cached resource only queues here, so failureCallback is never used, and nothing
		// happens until a later Update finds the resource due.
		if (resourceType.refreshPeriod != 0.0)
		{
			cacheableResources.AddLast(new CachedRESTfulResource(resourceType, resourceParameters, successCallback, useProxy));
		}
		else
		{
			resourceType.Get(null, resourceParameters, successCallback, failureCallback, useProxy);
		}
	}

	/// <summary>
	/// Subscribes to a cached resource described by a <see cref="RESTfulResourceTypeJson"/> or <see cref="RESTfulResourceTypeXml"/> from the server.
	/// </summary>
	/// <param name="resourceType">The type of the resource to get. @see RESTfulResourceClient#ConstructJsonResourceType.  This resource
	/// type must have a non-zero cache period.</param>
	/// <param name="resourceParameters">When the resource type was created, if parameters were supplied describing number wildcards,
	/// then the caller must supply the list of parameters in the order they appear in the <see cref="RESTfulResourceType"/>.</param>
	/// <param name="successCallback">Callback to invoke when the resource has been deemed different from the provided cache, using etags,  and the resource
	/// is supplied.  Being invoked indicates that our local cache of the file is now considered dirty and we require a reload.</param>
	/// <param name="failureCallback">Not used for cached resources.</param>
	/// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.  Default
	/// is <see cref="HttpWebClient.EUseProxy.False"/> to specify that this request should the default browser web stack.</param>
	public CachedRESTfulResource GetCachedResource(RESTfulResourceType resourceType, string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False)
	{
		// A zero period would let Update poll the resource on every frame, so it is rejected here.
		if (resourceType.refreshPeriod == 0.0)
		{
			throw new InvalidOperationException();
		}

		CachedRESTfulResource newResource = new CachedRESTfulResource(resourceType, resourceParameters, successCallback, useProxy);
		// The returned handle is the value that must be passed to RemoveCachedResource to stop
		// polling.
		cacheableResources.AddLast(newResource);
		return newResource;
	}

	/// <summary>
	/// Modifies the resource described by a <see cref="RESTfulResourceType"/> on the server.
	/// </summary>
	/// <param name="resourceType">The type of the resource to modify. @see RESTfulResourceClient#ConstructJsonResourceType.</param>
	/// <param name="modifyData">The data to use in modifying the resource.</param>
	/// <param name="resourceParameters">When the resource type was created, if parameters were supplied describing number wildcards,
	/// then the caller must supply the list of parameters in the order they appear in the <see cref="RESTfulResourceType"/>.</param>
	/// <param name="successCallback">The callback to invoke when the resource was successfully modified.</param>
	/// <param name="failureCallback">The callback to invoke when resource failed to be modified.</param>
	/// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.  Default
	/// is <see cref="HttpWebClient.EUseProxy.False"/> to specify that this request should the default browser web stack.</param>
	public void ModifyResource(RESTfulResourceType resourceType, string modifyData, string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False)
	{
		resourceType.Post(modifyData, resourceParameters, successCallback, failureCallback, useProxy);
	}

	/// <summary>
	/// Deletes the resource described by a <see cref="RESTfulResourceType"/> on the server.
	/// </summary>
	/// <param name="resourceType">The type of the resource to delete. @see RESTfulResourceClient#ConstructJsonResourceType.</param>
	/// <param name="resourceParameters">When the resource type was created, if parameters were supplied describing number wildcards,
	/// then the caller must supply the list of parameters in the order they appear in the <see cref="RESTfulResourceType"/>.</param>
	/// <param name="successCallback">The callback to invoke when the resource was successfully deleted.</param>
	/// <param name="failureCallback">The callback to invoke when resource failed to be deleted.</param>
	/// <param name="useProxy">Used to describe if we should route this request to the browser proxy when supported.  Default
	/// is <see cref="HttpWebClient.EUseProxy.False"/> to specify that this request should the default browser web stack.</param>
	public void DeleteResource(RESTfulResourceType resourceType, string[] resourceParameters = null, Action<HttpWebRequestResponse> successCallback = null, Action<HttpWebRequestResponse> failureCallback = null, HttpWebClient.EUseProxy useProxy = HttpWebClient.EUseProxy.False)
	{
		resourceType.Delete(resourceParameters, successCallback, failureCallback, useProxy);
	}

	/// <summary>
	/// Called by Unity on each frame to update components in the system.  Do not override.
	/// </summary>
	private void Update()
	{
		// Update is cheap when nothing is cached; a null list means OnEnable has not run yet.
		if (cacheableResources == null || cacheableResources.Count == 0)
		{
			return;
		}

		DateTime now = DateTime.UtcNow;
		LinkedListNode<CachedRESTfulResource> currentNode = cacheableResources.First;
		while (currentNode != null)
		{
			// Next is read before the current node might be removed, because a removed node's Next
			// no longer points into the list.
			LinkedListNode<CachedRESTfulResource> nextNode = currentNode.Next;
			CachedRESTfulResource resource = currentNode.Value;
			// A resource whose lastRequestTime is DateTime.MinValue always passes this check, so a
			// new entry is requested on its first pass.
			if (resource.lastRequestTime.AddMinutes(resource.resourceType.refreshPeriod) < now)
			{
				// Removing the resource before the request goes out means later frames cannot send
				// a second request while this one is still pending.
				cacheableResources.Remove(currentNode);
				pendingResources.Add(resource);
				// The time of the previous request becomes the If-Modified-Since value; setting
				// lastRequestTime to now first starts the next period from this poll.
				DateTime originalLastRequestTime = resource.lastRequestTime;
				resource.lastRequestTime = now;
				resource.resourceType.Get(originalLastRequestTime, resource.resourceParameters, (HttpWebRequestResponse response) => {
					bool invokeOnChangeCallback = false;
					// A response with no status code counts as unchanged, and 304 Not Modified
					// never triggers the change callback.
					if (response.StatusCode != null)
					{
						invokeOnChangeCallback = (response.StatusCode.Value != HttpStatusCode.NotModified);
					}

					if (invokeOnChangeCallback && resource.onChangeCallback != null && pendingResources.Contains(resource))
					{
						// An exception thrown by the caller's callback is logged and not rethrown,
						// so the resource below is still put back in the list.
						try
						{
							resource.onChangeCallback(response);
						}
						catch (Exception e)
						{
							Debug.LogError("Error invoking on change callback trigger (" + e.GetType() + "): " + e.Message + Environment.NewLine + e.StackTrace);
						}
					}

					// Re-add resources after are done processing.
					if (pendingResources.Remove(resource))
					{
						cacheableResources.AddLast(resource);
					}
				}, (HttpWebRequestResponse response) => {
					// Re-add resources after are done processing.
					if (pendingResources.Remove(resource))
					{
						cacheableResources.AddLast(resource);
					}
				}, resource.useProxy);
			}

			currentNode = nextNode;
		}
	}
}
