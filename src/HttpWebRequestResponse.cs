using System.Net;

/// <summary>
/// Allows access to the response code and message from a <see cref="HttpWebClient"/> request.
/// </summary>
public class HttpWebRequestResponse
{
	/// <summary>
	/// Constructs a <see cref="HttpWebRequestResponse"/> with only an error string.  This should only be used in situations where no
	/// status code or server response was available, such as network errors.
	/// </summary>
	public HttpWebRequestResponse(string _errorMessage) : this(null, null, _errorMessage)
	{
	}

	/// <summary>
	/// Constructs a <see cref="HttpWebRequestResponse"/>.
	/// </summary>
	/// <param name="_statusCode">The status code returned from the host server.  Or null if one wasn't obtained.</param>
	/// <param name="_body">Body of the server response.  This cannot be null but we allow it for API cleanliness.</param>
	/// <param name="_errorMessage">An error message.  This must be used in situations when we were unable to obtain/read
	/// a <see cref="HttpStatusCode"/> from the server.</param>
	public HttpWebRequestResponse(HttpStatusCode? _statusCode, string _body, string _errorMessage = null)
	{
		// Copy to deeply clone values to ensure that we own all memory
		StatusCode = (_statusCode == null) ? (HttpStatusCode?)null : (HttpStatusCode?)_statusCode;
		// string.Copy gives this response its own string instances, so later changes made through
		// the caller's references cannot reach it.
		Body = (_body == null) ? null : string.Copy(_body);
		ErrorMessage = (_errorMessage == null) ? null : string.Copy(_errorMessage);
	}

	public HttpStatusCode? StatusCode { get; private set; }

	public string StatusCodeDebugString
	{
		// The debug text shows both the enum name and its numeric value, for example "NotModified
		// (304)", and shows "<null>" when no status code was obtained.
		get { return (StatusCode != null) ? string.Format("{0} ({1})", StatusCode.ToString(), (int)StatusCode.Value) : "<null>"; }
	}
	 
	public string Body { get; private set; }

	public bool HasBody
	{
		get { return Body != null; }
	}

	public string BodyDebugString
	{
		// This separates three states so logs can tell them apart: "<null>" when no body was
		// received, "<empty>" for a zero-length body, and otherwise the body in single quotes.
		get { return (Body != null) ? ((Body.Length > 0) ? "'" + Body + "'" : "<empty>") : "<null>"; }
	}

	public string ErrorMessage { get; private set; }

	public bool HasErrorMessage
	{
		get { return ErrorMessage != null; }
	}

	public string DebugMessage
	{
		// The status and body are always included, and the error message goes in front only when
		// one exists.
		get { return HasErrorMessage ? ErrorMessage + " - StatusCode: " + StatusCodeDebugString + " - Body: " + BodyDebugString : "StatusCode: " + StatusCodeDebugString + " - Body: " + BodyDebugString; }
	}

	public HttpWebRequestResponse Copy()
	{
		HttpStatusCode? statusCode = null;
		if (StatusCode != null)
		{
			statusCode = StatusCode.Value;
		}
		// The status code is a nullable value type, so it is copied as-is; only the strings get
		// fresh copies.
		return new HttpWebRequestResponse(statusCode, HasBody ? string.Copy(Body) : null, HasErrorMessage ? string.Copy(ErrorMessage) : null);
	}
}
