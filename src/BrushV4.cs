namespace FormatBrush
{
    /// <summary>
    /// The brush for the Apollo and InScape connection modes; it runs the same sequence as BrushV3.
    /// </summary>
    public class BrushV4 : BrushV3
    {
    }
}
