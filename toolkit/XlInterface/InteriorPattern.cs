/*
 * Names the fill patterns of a range's interior by fixed integer values; members are not in value
 * order and some values are negative.
 */
namespace XlInterface
{
    /// <summary>Pattern of a range's interior.</summary>
    public enum InteriorPattern
    {
        xlChecker = 9,
        xlCrissCross = 16,
        xlGray8 = 18,
        xlGray16 = 17,
        xlGray25 = -4124,
        xlGray50 = -4125,
        xlGray75 = -4126,
        xlGrid = 15,
        xlHorizontal = -4128,
        xlLightDown = 13,
        xlLightHorizontal = 11,
        xlLightUp = 14,
        xlLightVertical = 12,
        xlSemiGray75 = 10,
        xlUp = -4162,
        xlVertical = -4166,
    }
}
