/*
 * Where a listed face lives: its file path and, for collections, its index.
 */
namespace UnicodeToGlyphIndex
{
  public class CFontInfo
  {
    public bool bttc { get; set; }
    public string strpath { get; set; }
    public uint nttcnum { get; set; }
  }
}
