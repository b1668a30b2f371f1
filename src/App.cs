using System.Windows;

namespace UnicodeToGlyphIndex
{
  public partial class App : Application
  {
  }
}
