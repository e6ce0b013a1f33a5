/*
 * Loads the stored "option" settings through Utility into the dialog's controls and writes them
 * back only when the dialog closes with DialogResult true. The constructor fills the controls
 * first and then attaches the OK and Cancel handlers. The buttons, Enter and Escape only set
 * DialogResult, which closes a window shown with ShowDialog and leads into OnClosing. OnClosing
 * saves when the result is true and then detaches the handlers. Option values pass through
 * Utility.GetData and Utility.SetData, keyed by section "option" and a value name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Reflection;

namespace GadLaun
{
    /// <summary>
    /// OptionWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class OptionWindow : Window
    {
        public OptionWindow()
        {
            // The named controls exist only after InitializeComponent, so it must run before
            // InitializeSettingData assigns them.
            InitializeComponent();
            InitializeSettingData();
            SetEvent(true);
            GC.Collect();
        }

        /// <summary>
        /// Reads each setting in turn; if any step throws, a message box is shown and the controls
        /// after that step keep their XAML defaults.
        /// </summary>
        private void InitializeSettingData()
        {
            try
            {
                int idx = 0;
                string def_back = "";
                string def_fore = "";
                string def_opacity = "";
                List<string> ls = new List<string>();

                // 全般
                chkRemember.IsChecked = (Utility.opt_rmb_point == "1") ? true : false;
                // As on the line above, only the exact string "1" checks the box, and any other
                // value, including empty, leaves it unchecked.
                chkTopmost.IsChecked = (Utility.opt_topmost == "1") ? true : false;
                def_opacity = Utility.GetData("option", "opacity");
                // The stored opacity value is turned into display text by Utility.GetOpacityString
                // before it is assigned.
                cmbOpacity.Text = Utility.GetOpacityString(def_opacity);

                // 色設定
                cmbBackColor.ItemsSource = Utility.colorProps;
                // Both combos share the same colorProps list, so a SelectedIndex in either maps
                // straight back to colorProps, which UpdateListProperty relies on.
                cmbForeColor.ItemsSource = Utility.colorProps;
                idx = 0;
                def_back = Utility.GetData("option", "color");
                def_fore = Utility.GetData("option", "fore");
                // A selection is restored only when both stored names are present; if either is
                // empty, neither combo is selected and saving leaves both stored colors as they
                // are.
                if (!string.IsNullOrEmpty(def_back) && !string.IsNullOrEmpty(def_fore))
                {
                    foreach (PropertyInfo pi in Utility.colorProps)
                    {
                        // Null entries still advance idx so it stays equal to the combo item
                        // index.
                        if (pi == null)
                        {
                            idx++;
                            continue;
                        }

                        // Example: if def_back names the third property, idx is 2 here and
                        // cmbBackColor.SelectedIndex becomes 2; a name that matches nothing leaves
                        // the combo unselected.
                        if (def_back == pi.Name)
                        {
                            cmbBackColor.SelectedIndex = idx;
                        }
                        if (def_fore == pi.Name)
                        {
                            cmbForeColor.SelectedIndex = idx;
                        }
                        idx++;
                    }
                }
                // def_opacity is reused here to hold the list size code.
                def_opacity = Utility.GetData("option", "sizetocontent");
                if (string.IsNullOrEmpty(def_opacity))
                {
                    def_opacity = "w";
                }
                cmbListSize.Text = Utility.GetSizeToContentString(def_opacity);

                // バージョン情報
                ls = Utility.GetVersionInfo();
                if (ls.Count == 3)
                {
                    lblAppName.Content = ls[0];
                    lblBuild.Content = ls[1];
                    lblCopyright.Content = ls[2];
                }
            }
            catch
            {
                MessageBox.Show("初期読み取りで例外が発生しました。", "例外発生", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Saving here covers both the OK button and Enter; Cancel, Escape or any close without a
        /// true result discards the edits.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // 値更新
            if (this.DialogResult == true)
            {
                this.UpdateListProperty();
            }

            // Detaches the handlers attached in the constructor.
            SetEvent(false);

            base.OnClosing(e);
            GC.Collect();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Lets the window be dragged by pressing the left button anywhere on it.
            this.DragMove();
            base.OnMouseLeftButtonDown(e);
            GC.Collect();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            Key key = e.Key;
            // Enter acts as OK and Escape as Cancel; other keys only reach the base handler.
            switch (key)
            {
                case Key.Return:
                    this.DialogResult = true;
                    break;

                case Key.Escape:
                    this.DialogResult = false;
                    break;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// OKボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// キャンセルボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Writes each control's value under "option" and returns false after showing a message if
        /// any step throws; values written before that step stay written. OnClosing ignores the
        /// return value.
        /// </summary>
        private bool UpdateListProperty()
        {
            bool bl = true;
            try
            {
                string val = "";

                // 全般
                Utility.SetData("option", "rememberpoint", chkRemember.IsChecked == false ? "0" : "1");
                // As on the line above, only false stores "0", so an indeterminate (null) check
                // state is stored as "1".
                Utility.SetData("option", "topmost", chkTopmost.IsChecked == false ? "0" : "1");

                // 色設定（未選択なら保存済みの値をそのまま残す）
                if (cmbBackColor.SelectedIndex >= 0)
                {
                    // The index is valid for colorProps because that list is the combo's
                    // ItemsSource.
                    Utility.SetData("option", "color", Utility.colorProps[cmbBackColor.SelectedIndex].Name);
                }
                if (cmbForeColor.SelectedIndex >= 0)
                {
                    Utility.SetData("option", "fore", Utility.colorProps[cmbForeColor.SelectedIndex].Name);
                }

                // リストサイズ
                ListBoxItem lbi;
                // The items are expected to be ListBoxItem elements whose Tag holds the stored
                // code; with no selection lbi is null, the Tag read throws, the catch reports it
                // and opacity is not saved.
                lbi = (ListBoxItem)cmbListSize.SelectedItem;
                // Convert.ToString turns a null Tag into an empty string.
                val = Convert.ToString(lbi.Tag);
                Utility.SetData("option", "sizetocontent", val);               

                // 透過
                if (cmbOpacity.SelectedIndex < 0)
                {
                    // No selection, or an item without a Tag, stores "1".
                    val = "1";
                }
                else
                {
                    lbi = (ListBoxItem)cmbOpacity.SelectedItem;
                    if (lbi.Tag != null)
                    {
                        val = Convert.ToString(lbi.Tag);
                    }
                    else
                    {
                        val = "1";
                    }
                }
                Utility.SetData("option", "opacity", val);
          
            }
            catch
            {
                MessageBox.Show("更新処理で例外が発生しました。", "例外発生", MessageBoxButton.OK, MessageBoxImage.Error);
                bl = false;
            }

            return bl;
        }

        /// <summary>
        /// true attaches and false detaches; removing with a new delegate works because delegates
        /// with the same target and method compare equal.
        /// </summary>
        private void SetEvent(bool _bl)
        {
            if (_bl == true)
            {
                btnOK.Click += new RoutedEventHandler(btnOK_Click);
                btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
            }
            else if (_bl == false)
            {
                btnOK.Click -= new RoutedEventHandler(btnOK_Click);
                btnCancel.Click -= new RoutedEventHandler(btnCancel_Click);
            }
        }
    }
}
