/*
 * Searches launcher items by name, optionally limited to one stored section, and launches the
 * selected results. Sections whose ids start with "box" are listed in cmbTarget by their "name"
 * value, and lSection keeps their ids in the same order. The search button passes the chosen
 * section and the trimmed text to Utility.SearchItems and binds the result list. Double-click or
 * Enter starts the Tag of each selected StackPanel through Utility.StartExec and closes after a
 * successful start; Escape and the exit button close directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GadLaun
{
    /// <summary>
    /// SearchWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchWindow : System.Windows.Window
    {
        /// <summary>
        /// Section ids collected in the same order as the names added to cmbTarget.
        /// </summary>
        private List<string> lSection = new List<string>();

        public SearchWindow()
        {
            InitializeComponent();
            InitializeSettingData();
            SetEvent(true);
            GC.Collect();
        }

        private void InitializeSettingData()
        {
            // Section取得
            Utility.section_id = Utility.GetSection();

            // セクションから値を取得
            foreach (string s in Utility.section_id)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    // Only ids whose first three characters are "box" are listed.
                    if (s.Substring(0, "box".Length) == "box")
                    {
                        cmbTarget.Items.Add(Utility.GetData(s, "name"));
                        // The id is added together with its display name so both lists stay
                        // index-aligned.
                        lSection.Add(s);
                    }
                }

            }

            // 選択状態
            if (cmbTarget.Items.Count > 0)
            {
                cmbTarget.SelectedIndex = 0;
            }

        }

        protected override void OnClosing(CancelEventArgs e)
        {
            SetEvent(false);

            base.OnClosing(e);
            GC.Collect();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            this.DragMove();
            base.OnMouseLeftButtonDown(e);
            GC.Collect();
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // The base handler runs only for a left-button double-click.
            if (e.LeftButton == MouseButtonState.Pressed) //  左ボタンが押されていたら
            {
                // The list stays disabled while the selected items are launched and is re-enabled
                // afterwards.
                this.lbMain.IsEnabled = false;

                // 選択状態の数繰り返し
                foreach (StackPanel sp in lbMain.SelectedItems)
                {
                    // Tag情報を参照
                    if (sp.Tag != null)
                    {
                        // ファイル実行
                        if (Utility.StartExec(Convert.ToString(sp.Tag)) == true)
                        {
                            this.Hide();
                            this.Close();
                        }
                    }
                }

                this.lbMain.IsEnabled = true;
                base.OnMouseDoubleClick(e);
            }

        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            Key key = e.Key;

            // Disabled for every key and re-enabled after the switch.
            this.lbMain.IsEnabled = false;

            switch (key)
            {
                case Key.Return:
                    // 選択状態の数繰り返し
                    foreach (StackPanel sp in lbMain.SelectedItems)
                    {
                        // Tag情報を参照
                        if (sp.Tag != null)
                        {
                            // ファイル実行
                            if (Utility.StartExec(Convert.ToString(sp.Tag)) == true)
                            {
                                this.Hide();
                                this.Close();
                            }
                        }
                    }
                    break;

                case Key.Escape:
                    this.Hide();
                    this.Close();
                    break;
            }

            this.lbMain.IsEnabled = true;
            base.OnKeyDown(e);
        }


        /// <summary>
        /// Search実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            string secname = "";
            // Index 0 or no selection passes an empty section name; otherwise the entry one below
            // is used, e.g. SelectedIndex 2 gives lSection[1].
            if(cmbTarget.SelectedIndex > 0)
            {
                secname = lSection[cmbTarget.SelectedIndex - 1];
            }
            else
            {
                secname = "";
            }

            // BeginInit and EndInit bracket the ItemsSource swap so the list is updated as one
            // change.
            lbMain.BeginInit();
            lbMain.ItemsSource = Utility.SearchItems(secname , txtBoxName.Text.Trim());
            lbMain.EndInit();

            // Shows the number of results followed by "件".
            lblCount.Content = Convert.ToString(lbMain.Items.Count) + "件";

            GC.Collect();
        }

        /// <summary>
        /// 画面を閉じる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden before it is closed.
            this.Hide();
            this.Close();
        }

        /// <summary>
        /// イベント発生メソッド
        /// </summary>
        /// <param name="_bl"></param>
        private void SetEvent(bool _bl)
        {
            if (_bl == true)
            {
                btnSearch.Click += new RoutedEventHandler(btnSearch_Click);
                btnExit.Click += new RoutedEventHandler(btnExit_Click);
            }
            else if (_bl == false)
            {
                btnSearch.Click -= new RoutedEventHandler(btnSearch_Click);
                btnExit.Click -= new RoutedEventHandler(btnExit_Click);
            }
        }
    }
}
