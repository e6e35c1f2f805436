using System;
using System.Net.Sockets;
using System.Linq;
using System.Collections.Concurrent;
using Newtonsoft.Json;

namespace Framework {
/// <summary>
/// Equality is by value on both fields and holds for two instances whose fields match, so two
/// players with the same base name differ only by sequenceId.
/// </summary>
[Serializable]
public class DisplayName : NetworkSerialisable
{
	/// A function that can be specified to test display names against profanity filters
	public static Func<string, bool> ExpletiveFilterAction = null;
	
	/// The minimum character length for a display name
	public const int MIN_DISPLAYNAME_LENGTH = 3;
	/// The maximum character length for a display name
	public const int MAX_DISPLAYNAME_LENGTH = 15;

	/// The "user friendly name" part of the display name
	[UnityEngine.SerializeField]  [JsonProperty]  private string baseName;
	/// The numeric part that makes the name unique when appended to the end of the baseName.
	[UnityEngine.SerializeField]  [JsonProperty]  private int sequenceId;

	// Default ctor
	public DisplayName() {}

	public DisplayName(string _baseName, int _sequenceId) {
		baseName = _baseName;
		sequenceId = _sequenceId;
	}

	/// The user friendly (i.e. non-unique) part of the display name
	[JsonIgnore]  public string BaseName { get { return baseName; } }
	/// Returns the number that makes this name unique when combined with BaseName
	[JsonIgnore]  public int SequenceId { get { return sequenceId; } }

	/// <summary>
	/// A default-constructed or deserialised-without-name instance counts as uninitialised; an
	/// empty string still counts as initialised.
	/// </summary>
	[JsonIgnore]  public bool IsInitialised { get { return (baseName != null); } }

	/// Returns a new DisplayName with a random sequence number for the given base name
	public static DisplayName CreateRandomSequenceName(string _baseName)
	{
		// The upper bound of the int overload is exclusive, so the sequence lies in 0 to
		// Int32.MaxValue - 1 and is never negative.
		return new DisplayName(_baseName, UnityEngine.Random.Range(0, Int32.MaxValue));
	}

	public void Serialise(NetworkWriter writer)
	{
		// Field order here must match Deserialise exactly, since the reader consumes values
		// positionally.
		writer.Write(baseName);
		writer.Write(sequenceId);
	}

	public void Deserialise(NetworkReader reader)
	{
		baseName = reader.ReadString();
		sequenceId = reader.ReadInt32();
	}
	
	public static DisplayName FromJObject(Newtonsoft.Json.Linq.JObject jObject)
	{
		if(jObject == null)
		{
			return null;
		}
		return (DisplayName)jObject.ToObject(typeof(DisplayName));
	}

	#region equality

	public static bool operator ==(DisplayName lhs, DisplayName rhs) {
		if(object.ReferenceEquals(lhs, rhs)) {
			return true;
		}
		// The casts to object stop these null checks from recursing into this operator.
		if(((object)lhs == null) || ((object)rhs == null))
		{
			return false;
		}
		return (lhs.baseName == rhs.baseName) && (lhs.sequenceId == rhs.sequenceId);
	}

	public static bool operator !=(DisplayName lhs, DisplayName rhs)
	{
		return !(lhs == rhs);
	}

	public override bool Equals(object obj)
	{
		if(obj == null) {
			return false;
		}
		if(!(obj is DisplayName)) {
			return false;
		}
		// Delegates to the == operator so Equals and == can never disagree.
		return ((DisplayName)obj) == this;
	}

	public override int GetHashCode()
	{
		// With no base name, falls back to reference hashing; two such instances compare equal yet
		// may hash differently.
		if(baseName == null) {
			return base.GetHashCode();
		}
		unchecked {
			const int Prime = 7;
			// Unchecked lets the multiply wrap instead of throwing, e.g. a hash of 400000000 times
			// 7 overflows silently.
			return (baseName.GetHashCode() * Prime) + sequenceId;
		}
	}

	#endregion

	public override string ToString()
	{
		return BaseName + " (" + SequenceId + ")";
	}

	public static bool IsValidDisplayName(DisplayName displayName)
	{
		if(displayName == null)
		{return false;}
		// Only the base name is validated; any sequenceId passes.
		return IsValidDisplayName(displayName.baseName);
	}

	/// Validates a user's name.
	public static bool IsValidDisplayName(string potentialDisplayName)
	{
		return ValidateDisplayName(potentialDisplayName) == ValidationResult.Valid;
	}

	public enum ValidationResult
	{
		Valid,
		TooShort,
		TooLong,
		TooManyNumbers,
		TrailingLeadingWhitespace,
		ContainsEmailAddress,
		ContainsNonPrintableCharacters,
		ContainsExpletives
	}

	/// Process the given string into a valid DisplayName baseName, or returns the reason why the string cannot be used as a name
	public static ValidationResult ValidateDisplayName(string potentialDisplayName)
	{
		// Null is reported as TooShort so callers need no separate null case.
		if(potentialDisplayName == null)
		{return ValidationResult.TooShort;} // Null names are too short

		// Reject names with leading and trailing whitespace
		if(potentialDisplayName.Trim().Length != potentialDisplayName.Length)
		{return ValidationResult.TrailingLeadingWhitespace;}

		if(
			// Early out to prevent us allocating lots of memory for very long strings
			potentialDisplayName.Trim().Length < MIN_DISPLAYNAME_LENGTH
			)
		{return ValidationResult.TooShort;} // Too short

		// Length counts UTF-16 code units, including any inner spaces, against the 15-unit limit.
		if(potentialDisplayName.Length > MAX_DISPLAYNAME_LENGTH)
		{return ValidationResult.TooLong;} // Too long

		var encoded = new System.Text.StringBuilder(potentialDisplayName.Length);
		bool containsNonPrintableChars = false;
		int numberOfNumbers = 0;
		foreach(char c in potentialDisplayName)
		{
			// Inner whitespace is skipped here, so it neither counts toward the minimum below nor
			// reaches the e-mail or expletive checks.
			if(char.IsWhiteSpace(c)) // Remove whitespace from the string
			{continue;} // Don't antagonise our US players - allow various flavours of space.

			if(char.IsControl(c)) // Reject control characters
			{containsNonPrintableChars = true;}
			else if(char.IsNumber(c)) // Count numbers
			{++numberOfNumbers;}
			else if(char.IsSurrogate(c)) // Starting our simplified support of foreign characters - anything over 65535 is not welcome
			{containsNonPrintableChars = true;}

			// Control and surrogate characters are still appended; only the flag decides rejection
			// after the loop.
			encoded.Append(c);
		}

		if(containsNonPrintableChars) {
			return ValidationResult.ContainsNonPrintableCharacters;
		}

		// Rechecked without spaces, so "a b" passes the earlier length check but fails here with 2
		// characters.
		if(encoded.Length < MIN_DISPLAYNAME_LENGTH) // Too short
		{return ValidationResult.TooShort;}

		// Up to four digits are allowed; "Bob12345" with five is rejected.
		if(numberOfNumbers > 4) {
			return ValidationResult.TooManyNumbers;
		}

		string output = encoded.ToString();

		// Scan for email addresses
		string emailPattern = @"([a-zA-Z0-9_\.-]+)@([\da-zA-Z\.-]+)\.([a-zA-Z\.]{2,6})";
		if(System.Text.RegularExpressions.Regex.IsMatch(output, emailPattern))
		{return ValidationResult.ContainsEmailAddress;}

		// Filter for expletives
		if((ExpletiveFilterAction != null) && ExpletiveFilterAction(output))
		{return ValidationResult.ContainsExpletives;}

		return ValidationResult.Valid;
	}
}

[Serializable]
public class DisplayNameRef : SyncRef<DisplayName> {}

}
