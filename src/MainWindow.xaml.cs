/*
 * Lets the user pick an installed font face and see every code point it maps, with its glyph index
 * and metrics, next to a dump of the typeface's properties. On load a modal ProgressWindow scans
 * the font folders and returns a sorted map from display key to file location, and its keys fill
 * the combo box. UpdateView opens the chosen face, lets a modal ProgressWindowGlyph build the
 * rows, binds them through the CollectionViewSource, writes the property text and sets the grid
 * font. Ctrl plus wheel resizes the text, and the font checkbox is kept in user settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace UnicodeToGlyphIndex
{
  /// <summary>
  /// MainWindow.xaml の相互作用ロジック
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Maps each display key to a file location and is replaced by the scan result on load. Combo
    /// items are only these keys, so any selected item indexes it.
    /// </summary>
    private SortedDictionary<string, CFontInfo> m_dicFontinfo = new SortedDictionary<string, CFontInfo>();
    private CollectionViewSource view = new CollectionViewSource();
    /// <summary>
    /// GetUni2Gid clears and refills this buffer, so every call returns the same instance.
    /// </summary>
    private ObservableCollection<CUNI2GID> uni2gids = new ObservableCollection<CUNI2GID>();
    /// <summary>
    /// Captured before any font change so SetFont can restore it.
    /// </summary>
    private FontFamily m_DataGridDefaultFontFamily;
    /// <summary>
    /// Face currently shown; SetFontbyFamilyName reads its family names, so it must be set before
    /// SetFont runs.
    /// </summary>
    private GlyphTypeface m_typeface;
    public MainWindow()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Order matters here. The default grid font is captured first, and ShowDialog blocks until the
    /// scan window closes. Only then is its map read and the combo filled. With no fonts found,
    /// SelectedItem stays null, so UpdateView throws and the catch below shows the error.
    /// </summary>
    private void Window_Loaded_1(object sender, RoutedEventArgs e)
    {
      try
      {
        m_DataGridDefaultFontFamily = DataGrid1.FontFamily;
        CheckBoxFont.IsChecked = Properties.Settings.Default.notChangeFont;
        var pw = new ProgressWindow();
        pw.Owner = Window.GetWindow(this);
        pw.ShowDialog();
        m_dicFontinfo = pw.dicFontinfo;

        InitializeCombo();
        UpdateView();
      }
      catch(Exception exc)
      {
        ShowErrorMessage(exc);
      }
    }
    /// <summary>
    /// Keys come in the dictionary's sorted order. Selecting index 0 raises SelectionChanged, whose
    /// handler is empty, so the caller loads the face through UpdateView.
    /// </summary>
    private void InitializeCombo()
    {
      foreach(KeyValuePair<string, CFontInfo> kv in m_dicFontinfo)
      {
        comboBox1.Items.Add(kv.Key);
      }
      if(comboBox1.Items.Count != 0)
      {
        comboBox1.SelectedIndex = 0;
      }
    }
    private GlyphTypeface GetGlyphTypeface(string fontfile)
    {
      return new GlyphTypeface(new Uri(fontfile));
    }
    private GlyphTypeface GetGlyphTypeface(string fontfile, uint nttcnum)
    {
      return makeGlyphTypefaceTTC(fontfile, nttcnum);
    }
    /// <summary>
    /// A collection face opens by file plus index; any other file opens by path alone.
    /// </summary>
    private GlyphTypeface GetGlyphTypeface(CFontInfo cfi)
    {
      GlyphTypeface typeface;
      if(!cfi.bttc)
      {
        typeface = GetGlyphTypeface(cfi.strpath);
      }
      else
      {
        typeface = GetGlyphTypeface(cfi.strpath, cfi.nttcnum);
      }
      return typeface;
    }
    GlyphTypeface makeGlyphTypefaceTTC(string fontfile, uint uttcnum)
    {
       // The face index travels as the URI fragment, e.g. index 2 gives "#2". The empty host and
       // port -1 leave a local file URI with no host or port.
       string fragment = "#" + uttcnum.ToString();
       return new GlyphTypeface(new UriBuilder(Uri.UriSchemeFile,"",-1, fontfile, fragment).Uri);
    }
    public static void ShowErrorMessage(Exception ex)
    {
      MessageBox.Show(
    "エラーが発生しました。開発元にお知らせください" + "\n\n" +
    "【Detail】" + "\n" + ex.Message + "\n\n" +
    "【StarkTrace】" + "\n" + ex.StackTrace,
    "exeptional error");
    }
    private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
    /// <summary>
    /// Closing the drop-down reloads the view even when the choice did not change.
    /// </summary>
    private void comboBox1_DropDownClosed(object sender, EventArgs e)
    {
      try
      {
        UpdateView();
      }
      catch(Exception exc)
      {
        ShowErrorMessage(exc);
      }
    }
    /// <summary>
    /// Loads the selected face, then refreshes the grid, the property text and the grid font in
    /// that order. m_typeface is assigned before SetFont reads it.
    /// </summary>
    private void UpdateView()
    {
      DisableUI();
      this.Cursor = Cursors.Wait;
      try
      {
        string sfamily = comboBox1.SelectedItem.ToString();
        CFontInfo cfi = m_dicFontinfo[sfamily];
        m_typeface = GetGlyphTypeface(cfi);
        updateGridView(cfi, m_typeface);
        updateFontInfo(cfi, m_typeface);
        SetFont();
      }
      finally
      {
        // Runs on failure too, so the window is usable again when the caller shows the error.
        this.Cursor = Cursors.Arrow;
        EnableUI();
      }
    }
    private void DisableUI()
    {
      this.IsEnabled = false;
    }
    private void EnableUI()
    {
      this.IsEnabled = true;
    }
    private void comboBox1_DropDownOpened(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// The glyph dialog blocks until it closes. Its row collection then becomes the view source,
    /// and the grid binds to the view through DataContext.
    /// </summary>
    private void updateGridView(CFontInfo cfi, GlyphTypeface typeface)
    {
      ProgressWindowGlyph pwg = new ProgressWindowGlyph(cfi, typeface);
      pwg.Owner = Window.GetWindow(this);
      pwg.ShowDialog();
      view.Source = pwg.uni2gids;
      DataGrid1.DataContext = view;
    }
    /// <summary>
    /// Writes one "Name : value" line per single-valued property, then one line per culture for
    /// each localized string table. For example, a family name stored in two languages gives two
    /// FamilyNames lines, each tagged with its culture's name.
    /// </summary>
    private void updateFontInfo(CFontInfo cfi, GlyphTypeface typeface)
    {
      string info = "";
      string name = Path.GetFileName(cfi.strpath);
      info = "FileName : " + name + Environment.NewLine;
      info += "GlyphCount : " + typeface.GlyphCount + Environment.NewLine;
      info += "Version : " + typeface.Version + Environment.NewLine;
      info += "Symbol : " + typeface.Symbol + Environment.NewLine;
      info += "Baseline : " + typeface.Baseline + Environment.NewLine;
      info += "CapsHeight : " + typeface.CapsHeight + Environment.NewLine;
      info += "Height : " + typeface.Height + Environment.NewLine;
      info += "XHeight : " + typeface.XHeight + Environment.NewLine;
      info += "StrikethroughPosition : " + typeface.StrikethroughPosition + Environment.NewLine;
      info += "StrikethroughThickness : " + typeface.StrikethroughThickness + Environment.NewLine;
      info += "UnderlinePosition : " + typeface.UnderlinePosition + Environment.NewLine;
      info += "UnderlineThickness : " + typeface.UnderlineThickness + Environment.NewLine;
      info += "Stretch : " + typeface.Stretch + Environment.NewLine;
      info += "Style : " + typeface.Style + Environment.NewLine;
      info += "StyleSimulations : " + typeface.StyleSimulations + Environment.NewLine;
      info += "EmbeddingRights : " + typeface.EmbeddingRights + Environment.NewLine;
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in typeface.FamilyNames)
      {
        info += "FamilyNames(" + kv.Key.ToString() + ") :" + kv.Value.ToString() + Environment.NewLine;
      }
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in typeface.Win32FamilyNames)
      {
        info += "Win32FamilyNames(" + kv.Key.ToString() + ") :" + kv.Value.ToString() + Environment.NewLine;
      }
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in typeface.Copyrights)
      {
        info += "Copyrights(" + kv.Key.ToString() + ") :" + kv.Value.ToString() + Environment.NewLine;
      }
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in typeface.DesignerNames)
      {
        info += "DesignerNames(" + kv.Key.ToString() + ") :" + kv.Value.ToString() + Environment.NewLine;
      }
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in typeface.DesignerUrls)
      {
        info += "DesignerUrls(" + kv.Key.ToString() + ") :" + kv.Value.ToString() + Environment.NewLine;
      }
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in typeface.ManufacturerNames)
      {
        info += "ManufacturerNames(" + kv.Key.ToString() + ") :" + kv.Value.ToString() + Environment.NewLine;
      }
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in typeface.SampleTexts)
      {
        info += "SampleTexts(" + kv.Key.ToString() + ") :" + kv.Value.ToString() + Environment.NewLine;
      }
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in typeface.Trademarks)
      {
        info += "Trademarks(" + kv.Key.ToString() + ") :" + kv.Value.ToString() + Environment.NewLine;
      }
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in typeface.VendorUrls)
      {
        info += "VendorUrls(" + kv.Key.ToString() + ") :" + kv.Value.ToString() + Environment.NewLine;
      }
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in typeface.VersionStrings)
      {
        info += "VersionStrings(" + kv.Key.ToString() + ") :" + kv.Value.ToString() + Environment.NewLine;
      }
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in typeface.LicenseDescriptions)
      {
        info += "LicenseDescriptions(" + kv.Key.ToString() + ") :" + kv.Value.ToString() + Environment.NewLine;
      }
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in typeface.Descriptions)
      {
        info += "Descriptions(" + kv.Key.ToString() + ") :" + kv.Value.ToString() + Environment.NewLine;
      }
      textFontInfo.Text = info;
    }

    /// <summary>
    /// Tests all 1,114,112 code points from 0 to 0x10FFFF and adds a row only where
    /// CharacterToGlyphMap has an entry, so rows come out in code-point order. Each metric is then
    /// looked up by that glyph index.
    /// </summary>
    private ObservableCollection<CUNI2GID> GetUni2Gid(CFontInfo cfi, GlyphTypeface typeface)
    {
      uni2gids.Clear();
      IDictionary<int, ushort> uni2gidmap = typeface.CharacterToGlyphMap;
      IDictionary<ushort, double> advanceheights = typeface.AdvanceHeights;
      IDictionary<ushort, double> advancewidths = typeface.AdvanceWidths;
      IDictionary<ushort, double> leftsidebearings = typeface.LeftSideBearings;
      IDictionary<ushort, double> rightsidebearings = typeface.RightSideBearings;
      IDictionary<ushort, double> topsidebearings = typeface.TopSideBearings;
      IDictionary<ushort, double> distancesfromhorizontalbaselinetoblackboxbottom = typeface.DistancesFromHorizontalBaselineToBlackBoxBottom;
      for(int uni = 0x000000; uni <= 0x10FFFF; uni++)
      {
        if(uni2gidmap.ContainsKey(uni))
        {
          ushort gid = uni2gidmap[uni];
          CUNI2GID uni2gid = new CUNI2GID();
          // Both values are padded to six hex digits: glyph 0x41 at code point 0x41 shows as
          // "000041" and "U+000041".
          uni2gid.GlyphIndex = gid.ToString("X6");
          uni2gid.Unicode = "U+" + uni.ToString("X6");
          uni2gid.AdvanceHeights = advanceheights[gid];
          uni2gid.AdvanceWidths = advancewidths[gid];
          uni2gid.LeftSideBearings = leftsidebearings[gid];
          uni2gid.RightSideBearings = rightsidebearings[gid];
          uni2gid.TopSideBearings = topsidebearings[gid];
          uni2gid.DistancesFromHorizontalBaselineToBlackBoxBottom = distancesfromhorizontalbaselinetoblackboxbottom[gid];
          var c = MakeChar(uni);
          uni2gid.Character = new string(c);
          uni2gids.Add(uni2gid);
        }
      }
      return uni2gids;
    }
    /// <summary>
    /// Turns a code point into UTF-16: one char below 0x10000, otherwise a surrogate pair. For
    /// 0x1F600, subtracting 0x10000 leaves 0xF600. Then 0xF600 / 0x400 = 0x3D gives the high unit
    /// 0xD83D, and 0xF600 % 0x400 = 0x200 gives the low unit 0xDE00.
    /// </summary>
    private char[] MakeChar(int ncharcode)
    {
      char[] retcode;
      if(ncharcode < 0x010000)
      {
        retcode = new char[1];
        retcode[0] = (char) ncharcode;
      }
      else
      {
        retcode = new char[2];
        ncharcode -= 0x10000;
        int upper = 0xD800 + ncharcode / 0x0400;
        int lower = 0xDC00 + ncharcode % 0x0400;
        retcode[0] = (char) upper;
        retcode[1] = (char) lower;
      }
      return retcode;
    }
    /// <summary>
    /// Both wheel handlers copy the size out and write it back, because a property cannot be passed
    /// by ref.
    /// </summary>
    private void DataGrid1_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      double nFontSize = DataGrid1.FontSize;
      ChangeFontSizebyWheel(ref nFontSize, e);
      DataGrid1.FontSize = nFontSize;
    }
    private void textFontInfo_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      double nFontSize = textFontInfo.FontSize;
      ChangeFontSizebyWheel(ref nFontSize, e);
      textFontInfo.FontSize = nFontSize;
    }
    /// <summary>
    /// Acts only while Ctrl is held and moves the size by 1 per event, whatever the delta's
    /// magnitude. Sizes grow only while below 200 and shrink only while above 1, so whole-number
    /// sizes stay within 1 to 200.
    /// </summary>
    void ChangeFontSizebyWheel(ref double fontSize, MouseWheelEventArgs e)
    {
      if((Keyboard.Modifiers & ModifierKeys.Control) != 0)
      {
        if(e.Delta > 0)
        {
          if(fontSize < 200)
          {
            fontSize += 1;
          }
        }
        else
        {
          if(fontSize > 1)
          {
            fontSize -= 1;
          }
        }
        // Marking the preview event handled stops Ctrl+wheel from also scrolling; without Ctrl the
        // event passes on and scrolls as usual.
        e.Handled = true;
      }

    }
    /// <summary>
    /// A checked box restores the captured default font; an unchecked box shows rows in the
    /// selected face. An indeterminate (null) state falls to the else branch and keeps the default.
    /// </summary>
    private void SetFont()
    {
      if(CheckBoxFont.IsChecked == false)
      {
        SetFontbyFamilyName();
      }
      else
      {
        DataGrid1.FontFamily = m_DataGridDefaultFontFamily;
      }
    }
    /// <summary>
    /// Tries the typeface's family names, one per culture, until FontFamily accepts one. With no
    /// names, rtnbool keeps its initial true and the grid font is untouched. When every name
    /// throws, it returns false and the grid keeps its previous family.
    /// </summary>
    private bool SetFontbyFamilyName()
    {
      bool rtnbool = true;
      foreach(KeyValuePair<System.Globalization.CultureInfo, string> kv in m_typeface.FamilyNames)
      {
        var familyname = kv.Value.ToString();

        try
        {
          FontFamily fontFamily = new FontFamily(familyname);
          DataGrid1.FontFamily = fontFamily;
          rtnbool = true;
        }
        catch(ArgumentException)
        {
          rtnbool = false;
        }
        // Stops at the first success. A failure sets rtnbool false, so the loop tries the next
        // name.
        if(rtnbool == true) break;
      }
      return rtnbool;
    }

    /// <summary>
    /// Saves the checkbox for the next run, with null saved as false; Window_Loaded_1 reads the
    /// same setting back.
    /// </summary>
    private void Window_Closed(object sender, EventArgs e)
    {
      if(CheckBoxFont.IsChecked == true)
      {
        UnicodeToGlyphIndex.Properties.Settings.Default.notChangeFont = true;
      }
      else
      {
        UnicodeToGlyphIndex.Properties.Settings.Default.notChangeFont = false;
      }
      UnicodeToGlyphIndex.Properties.Settings.Default.Save();
    }
  }
}
