/*
 * Option values for status-icon placement and vitals text formatting.
 */
namespace CleanHud
{
    internal enum StatusPlacement
    {
        TopRight,
        TopCenter,
        AboveVitals,
    }

    internal enum VitalsText
    {
        ValueAndPercent,
        Percent,
        Value,
    }
}
