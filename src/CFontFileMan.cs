/*
 * Opens a font file read-only and, when its first four bytes match the font-collection header tag,
 * reads the number of faces from the big-endian header. The constructor does all the reading, so
 * GetFontNumber only returns the stored count. For a file that is not a collection, or on any open
 * or read error, the count stays 0. A file shorter than the header is one such error. Errors
 * appear in a message box instead of being thrown, and the stream is closed then.
 */
using System;
using System.IO;
using System.Windows;

namespace UnicodeToGlyphIndex
{
  class CFontFileMan : IDisposable
  {
    FileStream m_infs;
    uint m_fontnum;
    public CFontFileMan(string sfontfile)
    {
      try
      {
        m_infs = new FileStream(sfontfile, FileMode.Open, FileAccess.Read);
        if(IsTTC())
        {
          ReadFontNumber();
        }
      }
      catch(Exception exc)
      {
        MessageBox.Show("[原因]\n" + exc.Message + "\n[stack]\n" + exc.StackTrace, "例外 FontFile関連");
        Dispose();
      }
    }
    public void Dispose()
    {
      try
      {
        if(m_infs != null)
        {
          m_infs.Close();
          m_infs.Dispose();
        }
      }
      catch(Exception exc)
      {
        MessageBox.Show("[原因]\n" + exc.Message + "\n[stack]\n" + exc.StackTrace, "例外 FontFile関連");
      }
    }
    bool IsTTC()
    {
      m_infs.Seek(0, SeekOrigin.Begin);
      BinaryReader reader = new BinaryReader(m_infs);
      byte[] chartag = { reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte() };
      bool rtn = false;
      if(chartag[0] == 0x74 && chartag[1] == 0x74 && chartag[2] == 0x63 && chartag[3] == 0x66)
      {
        rtn = true;
      }
      else
      {
        rtn = false;
      }
      return rtn;
    }

    void ReadFontNumber()
    {
      m_infs.Seek(0, SeekOrigin.Begin);
      BinaryReader reader = new BinaryReader(m_infs);
      byte[] chartag = { reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte() };
      // BinaryReader reads little-endian but the header is big-endian, so each value goes through
      // B2L; the version is read only to step past it.
      uint ttcversion = B2L(reader.ReadUInt32());
      m_fontnum = B2L(reader.ReadUInt32());
    }
    public uint GetFontNumber()
    {
      return m_fontnum;
    }
    private uint B2L(uint ubig)
    {
      // Reverses the byte order: bytes 00 00 00 03 read as 0x03000000 and come back as 3.
      return (ubig << 24) | ((ubig << 8) & 0x00ff0000) | ((ubig >> 8) & 0x0000ff00) | ((ubig >> 24) & 0x000000ff);
    }
  }
}
