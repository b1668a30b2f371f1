/*
 * Builds, on a background task, a list of every Unicode code point in a font's character map with
 * its glyph index and per-glyph metrics, then closes the window. The constructor stores the font
 * info and glyph typeface. Window_Loaded runs DoWork off the UI thread, and DoWork replaces the
 * stored collection with the one GetUni2Gid returns. Callers read uni2gids after the window has
 * closed to get the finished list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace UnicodeToGlyphIndex
{
    /// <summary>
    /// ProgressWindowGlyph.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressWindowGlyph : Window
    {
        /// <summary>
        /// Until DoWork finishes, uni2gids returns this empty collection; after that, the property
        /// returns the new collection, not this instance.
        /// </summary>
        ObservableCollection<CUNI2GID> m_uni2gids = new ObservableCollection<CUNI2GID>();
        public ProgressWindowGlyph(CFontInfo cfi, System.Windows.Media.GlyphTypeface typeface)
        {
            InitializeComponent();
            m_cfi = cfi;
            m_typeface = typeface;
        }
        CFontInfo m_cfi;
        System.Windows.Media.GlyphTypeface m_typeface;

        public ObservableCollection<CUNI2GID> uni2gids
        {
            get { return m_uni2gids; }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Awaiting resumes on the UI thread, so the window closes there and only after the
            // whole map is built.
            await System.Threading.Tasks.Task.Run(() => DoWork());
            this.Close();
        }

        private void DoWork()
        {
            m_uni2gids = GetUni2Gid(m_cfi, m_typeface);
        }

        /// <summary>
        /// Code points are scanned in ascending order from 0 to 0x10FFFF, so the result is sorted
        /// by code point. Each metric table is looked up by the glyph index that the character map
        /// gives. For example, glyph 0x41 becomes "000041" and code point 0x1F600 becomes
        /// "U+01F600".
        /// </summary>
        private ObservableCollection<CUNI2GID> GetUni2Gid(CFontInfo cfi, System.Windows.Media.GlyphTypeface typeface)
        {
            ObservableCollection<CUNI2GID> uniChars = new ObservableCollection<CUNI2GID>();

            IDictionary<int, ushort> characterMap = typeface.CharacterToGlyphMap;

            IDictionary<ushort, double> AdvanceHeights = typeface.AdvanceHeights;
            IDictionary<ushort, double> AdvanceWidths = typeface.AdvanceWidths;
            IDictionary<ushort, double> LeftSideBearings = typeface.LeftSideBearings;
            IDictionary<ushort, double> RightSideBearings = typeface.RightSideBearings;
            IDictionary<ushort, double> TopSideBearings = typeface.TopSideBearings;

            IDictionary<ushort, double> DistancesFromHorizontalBaselineToBlackBoxBottom = typeface.DistancesFromHorizontalBaselineToBlackBoxBottom;

            // Unicodeコードポイントマップ作る。
            for (int codePoint = 0x0000; codePoint <= 0x10FFFF; ++codePoint)
            {
                if (characterMap.ContainsKey(codePoint))
                {
                    ushort nIndex = characterMap[codePoint];
                    CUNI2GID uni2gid = new CUNI2GID();
                    uni2gid.GlyphIndex = nIndex.ToString("X6");
                    uni2gid.Unicode = "U+" + codePoint.ToString("X6");
                    uni2gid.AdvanceHeights = AdvanceHeights[nIndex];
                    uni2gid.AdvanceWidths = AdvanceWidths[nIndex];
                    uni2gid.LeftSideBearings = LeftSideBearings[nIndex];
                    uni2gid.RightSideBearings = RightSideBearings[nIndex];
                    uni2gid.TopSideBearings = TopSideBearings[nIndex];
                    uni2gid.DistancesFromHorizontalBaselineToBlackBoxBottom = DistancesFromHorizontalBaselineToBlackBoxBottom[nIndex];
                    char[] ca = MakeChar(codePoint);
                    uni2gid.Character = new string(ca);
                    uniChars.Add(uni2gid);
                }
            }

            return uniChars;
        }

        private char[] MakeChar(int ncharcode)
        {
            // Unicodeのコードポイントをchar変数に格納する。
            // サロゲートペアは4バイトになるのでchar変数は配列にしてサロゲートペアの2文字を格納できるようにする。
            char[] chars;
            // Code points below 0x10000 fit in one UTF-16 char; anything higher is split into a
            // surrogate pair.
            if (ncharcode < 0x10000)
            {
                chars = new char[1];
                chars[0] = (char)ncharcode;
            }
            else
            {
                int nsurrogatecode;
                chars = new char[2];
                //Surrogate Pair
                ncharcode = ncharcode - 0x10000;
                // For example, 0x1F600 - 0x10000 = 0xF600; 0xF600 / 0x400 = 0x3D gives the high
                // surrogate 0xD83D, and 0xF600 % 0x400 = 0x200 gives the low surrogate 0xDE00.
                nsurrogatecode = 0xD800 + (ncharcode / 0x400);
                chars[0] = (char)nsurrogatecode;
                nsurrogatecode = 0xDC00 + (ncharcode % 0x400);
                chars[1] = (char)nsurrogatecode;
            }
            return chars;
        }
    }
}
