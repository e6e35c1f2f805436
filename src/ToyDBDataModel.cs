/// <summary>
/// Data linking a toy's group and model ids to a config id.
/// </summary>
public class ToyConfigMapping
{
  public uint m_groupId;
  public uint m_modelId;
  public int configMappingId;
}

public class AccessoryConfigMapping : ToyConfigMapping
{
  public int defaultCorestoneTemplateId;
}
