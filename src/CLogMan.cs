/*
 * Static log writer. Start must come before WriteLine and Close; it opens a new UTF-16 file in
 * append mode beside the executing assembly, named with the local time to the second.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;

namespace UnicodeToGlyphIndex
{
  static class CLogMan
  {
    static StreamWriter _sw;
    public static void Start()
    {
      DateTime dt = DateTime.Now;
      _sw = new StreamWriter(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)  + Path.DirectorySeparatorChar + "GlyphTypeFace_" + dt.ToString("yyyyMMddHHmmss") + ".log", true, Encoding.Unicode);
    }
    public static void Close()
    {
      _sw.Close();
    }
    public static void WriteLine(object value)
    {
      _sw.WriteLine(value);
    }
  }
}
