/*
 * One progress report: percent done and the file just scanned.
 */
namespace UnicodeToGlyphIndex
{
  public class CProgressInfo
  {
      public int percent;
      public string fontname;
  }
}
