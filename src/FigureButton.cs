/// <summary>
/// The buttons on a figure's base; the value is the button index the FusionCore reports.
/// </summary>
public enum FigureButton
{
    Button0 = 0,
    Button1 = 1,
}
