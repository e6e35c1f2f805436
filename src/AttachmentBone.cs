/// <summary>
/// Where an item attaches; None is zero, so it is the default.
/// </summary>
public enum AttachmentBone
{
	None = 0,
	Hand,
	Back,
}
