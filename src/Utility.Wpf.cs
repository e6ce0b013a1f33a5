/*
 * Turns stored settings into WPF values, such as sizing modes and color brushes, and builds the
 * visual list entries for items found in the settings file. SearchItems walks the box sections and
 * their "key" lists through GetData and tags each entry with its item section. GetBoxInfo reads
 * those tags back from a list box's selection. SetBoxInfo makes every open BoxWindow reload from
 * the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GadLaun
{
    /// <summary>
    /// 共通処理（画面・色・検索）
    /// </summary>
    public static partial class Utility
    {
        #region 変数
        /// <summary>
        /// 色の一覧（Colors の公開プロパティ。保存する値は Name）
        /// </summary>
        public static PropertyInfo[] colorProps = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static);
        #endregion

        #region 表示
        /// <summary>
        /// サイズ調整の取得（"w"・"h"・"wh"、それ以外は Manual）
        /// </summary>
        public static SizeToContent GetSizeToContent(string value)
        {
            // Any other value, including empty, gives Manual, so an unset box keeps a fixed size.
            switch (value)
            {
                case "w": return SizeToContent.Width;
                case "h": return SizeToContent.Height;
                case "wh": return SizeToContent.WidthAndHeight;
                default: return SizeToContent.Manual;
            }
        }

        /// <summary>
        /// 保存された色のブラシ（未保存なら背景 WhiteSmoke・文字 Black）
        /// </summary>
        /// <param name="kind">"Back" または "Fore"</param>
        public static Brush SetBackForeColor(string kind, string section, string key)
        {
            string name = GetData(section, key);
            // The stored name is looked up as a property of Colors, case-sensitively: "Blue" gives
            // Colors.Blue, while "blue", an unknown name or an empty value falls through to the
            // default brush.
            PropertyInfo pi = string.IsNullOrEmpty(name) ? null : typeof(Colors).GetProperty(name);
            if (pi != null)
            {
                return new SolidColorBrush((Color)pi.GetValue(null, null));
            }
            // Any kind other than "Back" gets the foreground default.
            return ("Back" == kind) ? Brushes.WhiteSmoke : Brushes.Black;
        }
        #endregion

        #region Box
        /// <summary>
        /// 選択中の Box のセクション名
        /// </summary>
        public static List<string> GetBoxInfo(ListBox _lb)
        {
            List<string> ls = new List<string>();
            // Tags come back as strings in selection order; in BoxWindow they are item sections.
            foreach (ListBoxItem item in _lb.SelectedItems)
            {
                ls.Add(Convert.ToString(item.Tag));
            }
            return ls;
        }

        /// <summary>
        /// 開いている Box の再読み込み
        /// </summary>
        public static void SetBoxInfo(WindowCollection wc)
        {
            // Windows of any other type in the collection are skipped.
            foreach (Window wd in wc)
            {
                BoxWindow bw = wd as BoxWindow;
                if (bw != null)
                {
                    bw.InitializeSettingData();
                }
            }
        }

        /// <summary>
        /// アイテムの検索（section が空なら全 Box、name が空なら全アイテム）
        /// </summary>
        /// <returns>画像と名前の StackPanel（Tag はアイテムのセクション）</returns>
        public static IEnumerable SearchItems(string section, string name)
        {
            List<StackPanel> ls = new List<StackPanel>();
            foreach (string box in GetSection())
            {
                // With an empty section, every section whose name starts with "box" is searched;
                // otherwise only the exact name is.
                if (("" == section) ? !box.StartsWith("box") : (box != section))
                {
                    continue;
                }
                foreach (string item in GetData(box, "key").Split(','))
                {
                    string item_name = GetData(item, "name");
                    // Skips the empty entry that a blank or trailing-comma "key" produces
                    // ("item1," gives "item1" and ""). Also skips names that do not contain the
                    // search text, compared case-sensitively; an empty search text matches every
                    // name.
                    if (string.IsNullOrEmpty(item) || !item_name.Contains(name))
                    {
                        continue;
                    }
                    Image imgImage = new Image();
                    // The icon value becomes a relative path under Images with a .jpg extension,
                    // so "folder" gives Images\folder.jpg.
                    imgImage.Source = new BitmapImage(new Uri("Images\\" + GetData(item, "icon") + ".jpg", UriKind.Relative));
                    imgImage.Height = 25;
                    TextBlock tblText = new TextBlock();
                    tblText.Text = item_name;
                    tblText.VerticalAlignment = VerticalAlignment.Center;
                    tblText.Margin = new Thickness(5, 0, 0, 0);
                    StackPanel stpanBack = new StackPanel();
                    stpanBack.Orientation = Orientation.Horizontal;
                    stpanBack.Children.Add(imgImage);
                    stpanBack.Children.Add(tblText);
                    // BoxWindow copies this Tag to the list entry it wraps around the panel.
                    stpanBack.Tag = item;
                    ls.Add(stpanBack);
                }
            }
            return ls;
        }
        #endregion
    }
}
