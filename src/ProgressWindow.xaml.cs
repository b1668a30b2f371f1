/*
 * Scans the system Fonts folder, plus the per-user fonts folder under local application data when
 * it exists. It builds a sorted map from "family-face(file)" to each face's location, opening .ttf
 * and .otf files directly and each .ttc face by index. The scan runs on a pool thread, and a
 * Progress object made on the UI thread passes updates to ShowProgress there. The window refuses
 * to close until the scan ends, then closes itself, and the owner reads dicFontinfo afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Controls;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Threading.Tasks;

namespace UnicodeToGlyphIndex
{
  /// <summary>
  /// ProgressWindow.xaml の相互作用ロジック
  /// </summary>
  public partial class ProgressWindow : Window
  {
    /// <summary>
    /// DoWork creates this map fresh; it is null before the scan starts.
    /// </summary>
    private SortedDictionary<string, CFontInfo> m_dicFontinfo;
    public SortedDictionary<string, CFontInfo> dicFontinfo
    {
      get { return m_dicFontinfo; }
    }
    /// <summary>
    /// True only while DoWork runs, and the Closing handler cancels every close during that time.
    /// It is cleared before the Loaded handler calls Close, so that call succeeds.
    /// </summary>
    bool doWorking = false;
    public ProgressWindow()
    {
      InitializeComponent();
    }

    private async void ProgressWindow1_Loaded(object sender, RoutedEventArgs e)
    {
      // Created on the UI thread, so ShowProgress runs there and may update the label and the bar.
      var progress = new Progress<CProgressInfo>(ShowProgress);
      doWorking = true;
      await Task.Run(() => DoWork(progress));
      doWorking = false;
      this.Close();
    }
    void ShowProgress(CProgressInfo pinf)
    {
      label1.Content = pinf.percent + "％" + "\n" + pinf.fontname;
      progressBar.Value = pinf.percent;
    }

    /// <summary>
    /// Every file in the folders counts toward progress, font or not. The percent uses integer
    /// division: file 3 of 250 gives 300 / 250 = 1. The loop body runs only when the list is
    /// non-empty, so the divisor is never zero. An exception outside the per-file handlers ends the
    /// scan, keeps what was already registered and is shown in a message box.
    /// </summary>
    string DoWork(IProgress<CProgressInfo> progress)
    {
      try
      {
        List<string> lstFontFilePath = new List<string>();
        var files = Directory.EnumerateFiles(Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts));
        lstFontFilePath.AddRange(files);

        string localFonts = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\Fonts";
        if(Directory.Exists(localFonts))
        {
          var filesl = Directory.EnumerateFiles(localFonts);
          lstFontFilePath.AddRange(filesl);
        }
        m_dicFontinfo = new SortedDictionary<string, CFontInfo>();
        int i = 0;
        foreach(var str in lstFontFilePath)
        {
          string ext = Path.GetExtension(str);
          string filename = Path.GetFileName(str);
          // Extensions are compared case-insensitively, so ".TTF" matches as well.
          if(string.Compare(ext, ".ttf", true) == 0 || string.Compare(ext, ".otf", true) == 0)
          {
            try
            {
              GlyphTypeface typeface = new GlyphTypeface(new Uri(str));
              registFontDic(GetFamilyName(typeface), GetFaceName(typeface), str);
            }
            catch(NullReferenceException)
            {
            }
            // A damaged or unreadable file skips only itself, and the scan goes on.
            catch(FileFormatException)
            {
            }
            catch(IOException)
            {
            }
          }
          if(string.Compare(ext, ".ttc", true) == 0)
          {
            uint countFonts;
            // The manager reports its own open or read errors and then returns 0, so such a file
            // registers no faces.
            using(var cMan = new CFontFileMan(str))
            {
              countFonts = cMan.GetFontNumber();
            }
            // Each face index is opened on its own; a face that fails to load is skipped and later
            // indexes are still tried.
            for(uint j = 0; j < countFonts; j++)
            {
              try
              {
                string sfragment = "#" + j.ToString();
                GlyphTypeface typeface = new GlyphTypeface(new UriBuilder(Uri.UriSchemeFile, "", -1, str, sfragment).Uri);
                registFontDic(GetFamilyName(typeface), GetFaceName(typeface), str, true, j);
              }
              catch(NullReferenceException)
              {
                continue;
              }
              catch(FileFormatException)
              {
                continue;
              }
              catch(IOException)
              {
                continue;
              }
            }
          }
          i++;        
          var info = new CProgressInfo();
          info.percent = i * 100 / lstFontFilePath.Count();
          info.fontname = filename; 
          progress.Report(info);
        }
      }
      catch(Exception exc)
      {
        ShowErrorMessage(exc);
      }
      return "全て完了";
    }

    private void registFontDic(string familyName, string faceName, string fontfile)
    {
      string key = GetFontKey(familyName, faceName, fontfile);
      var cfi = new CFontInfo();
      cfi.bttc = false;
      cfi.strpath = fontfile;
      cfi.nttcnum = 0;
      // A duplicate key replaces the earlier entry. The key includes the file name, so two entries
      // clash only when the same family, face and file name appear twice, as when one file is
      // installed both system-wide and per-user; the per-user copy is then listed.
      m_dicFontinfo[key] = cfi;
    }
    /// <summary>
    /// Faces of one collection share a file name, so their keys differ only by family and face. Two
    /// faces with equal names collide, and the later index wins.
    /// </summary>
    private void registFontDic(string familyName, string faceName, string fontfile, bool bTTC, uint nttcnum)
    {
      string key = GetFontKey(familyName, faceName, fontfile);
      var cfi = new CFontInfo();
      cfi.bttc = bTTC;
      cfi.strpath = fontfile;
      cfi.nttcnum = nttcnum;
      m_dicFontinfo[key] = cfi;
    }
    /// <summary>
    /// E.g. family "Sample", face "Bold" and a path ending in "sample.ttf" give
    /// "Sample-Bold(sample.ttf)"; the folder part is dropped.
    /// </summary>
    string GetFontKey(string familyName, string faceName, string fontfile)
    {
      return familyName + "-" + faceName + "(" + Path.GetFileName(fontfile) + ")";
    }
    /// <summary>
    /// Uses the current culture's name and falls back to en-US when that is null or empty;
    /// GetFaceName does the same for face names.
    /// </summary>
    private string GetFamilyName(GlyphTypeface typeface)
    {
      var FamilyNames = typeface.FamilyNames;
      string sFamilyName = FamilyNames[CultureInfo.CurrentCulture];
      if(String.IsNullOrEmpty(sFamilyName))
      {
        CultureInfo en = new CultureInfo("en-US", false);
        sFamilyName = FamilyNames[en];
      }
      return sFamilyName;
    }
    private string GetFaceName(GlyphTypeface typeface)
    {
      var FaceNames = typeface.FaceNames;
      string sFaceName = FaceNames[CultureInfo.CurrentCulture];
      if(String.IsNullOrEmpty(sFaceName))
      {
        CultureInfo en = new CultureInfo("en-US", false);
        sFaceName = FaceNames[en];
      }
      return sFaceName;
    }
    public static void ShowErrorMessage(Exception ex)
    {
      System.Windows.MessageBox.Show(
    "エラーが発生しました。開発元にお知らせください" + "\n\n" +
    "【エラー内容】" + "\n" + ex.Message + "\n\n" +
    "【スタックトレース】" + "\n" + ex.StackTrace,
    "exeptional error",
    MessageBoxButton.OK, MessageBoxImage.Error);
    }
    void ProgressWindow1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if(doWorking)
      {
        e.Cancel = true;
      }
    }
  }
}
