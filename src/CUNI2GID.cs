/*
 * One grid row: a character, its code point and glyph index as hex text, and that glyph's metrics
 * from the typeface.
 */
namespace UnicodeToGlyphIndex
{
  public class CUNI2GID
  {
    public string Character { get; set; }
    public string Unicode { get; set; }
    public string GlyphIndex { get; set; }
    public double AdvanceHeights { get; set; }
    public double AdvanceWidths { get; set; }
    public double LeftSideBearings { get; set; }
    public double RightSideBearings { get; set; }
    public double TopSideBearings { get; set; }
    public double DistancesFromHorizontalBaselineToBlackBoxBottom { get; set; }
  }
}
