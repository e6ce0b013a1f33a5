/*
 * Shows one box from the settings file as a window that lists its items, and lets the user launch,
 * add, edit and delete them by keyboard or double-click. The box's section name is fixed at
 * construction and keys every read and write. InitializeSettingData rebuilds the title, colors,
 * opacity, size, position and item list from the file. Each change made through the window writes
 * to the file first and then calls it again to redraw. Every list entry carries its item's section
 * in Tag, which is how launch, edit and delete find the item, and closing stores the window
 * position under "boxpoint".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GadLaun
{
    /// <summary>
    /// BoxWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class BoxWindow : Window
    {
        #region 初期化

        /// <summary>
        /// 表示する Box のセクション
        /// </summary>
        private string strSection = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="section">Box のセクション</param>
        public BoxWindow(string section)
        {
            InitializeComponent();
            // Must be set before InitializeSettingData, which reads every value through
            // MyBoxSection.
            this.strSection = section;
            this.InitializeSettingData();
            this.SetEvent(true);
            GC.Collect();
        }

        /// <summary>
        /// 表示中の Box のセクション
        /// </summary>
        public string MyBoxSection
        {
            get { return this.strSection; }
        }

        /// <summary>
        /// Box とアイテムの読み込み（Utility.SetBoxInfo からも呼ばれる）
        /// </summary>
        internal void InitializeSettingData()
        {
            // Can run again on an open window, after an edit, a delete or a call from
            // Utility.SetBoxInfo, so every value it sets is overwritten and the item list is
            // rebuilt from scratch.
            try
            {
                string strvalue = "";
                string[] values;
                int intvalue = 0;
                double dblvalue = 0.0;
                List<ListBoxItem> items = new List<ListBoxItem>();

                this.txtbName.Text = Utility.GetData(this.MyBoxSection, "name");
                this.rMain.Fill = Utility.SetBackForeColor("Back", this.MyBoxSection, "color");
                strvalue = Utility.GetData(this.MyBoxSection, "opacity");
                // A missing or non-numeric opacity leaves the window's current Opacity unchanged.
                if (double.TryParse(strvalue, out dblvalue))
                {
                    this.Opacity = dblvalue;
                }
                // Resetting to Manual and to 170 by 175 before applying the stored mode means "h"
                // sizes only the height to the content while the width stays 170. An unknown or
                // empty mode keeps 170 by 175 even if the window was auto-sized before a reload.
                this.SizeToContent = System.Windows.SizeToContent.Manual;
                this.Width = 170;
                this.Height = 175;
                strvalue = Utility.GetData(this.MyBoxSection, "sizetocontent");
                this.SizeToContent = Utility.GetSizeToContent(strvalue);
                values = Utility.GetData(this.MyBoxSection, "boxpoint").Split(',');
                // Only a value of exactly two comma-separated parts is used, and each part is
                // parsed on its own: "120,abc" moves only Left to 120, and an empty value leaves
                // the window where it is.
                if (values.Length == 2)
                {
                    if (int.TryParse(values[0], out intvalue))
                    {
                        this.Left = intvalue;
                    }
                    if (int.TryParse(values[1], out intvalue))
                    {
                        this.Top = intvalue;
                    }
                }

                // アイテムは "key" に並ぶものを "index" の順に表示する
                foreach (StackPanel sp in Utility.SearchItems(this.MyBoxSection, ""))
                {
                    ListBoxItem item = new ListBoxItem();
                    item.Content = sp;
                    // The item's section travels in Tag, and GetBoxInfo reads it back for launch,
                    // edit and delete.
                    item.Tag = sp.Tag;
                    item.Foreground = Utility.SetBackForeColor("Fore", Convert.ToString(sp.Tag), "fore");
                    items.Add(item);
                }
                // Clearing happens after the items are built, so an exception while reading the
                // box's values or searching its items leaves the previous list on screen.
                this.lbMain.Items.Clear();
                // A missing or non-numeric "index" counts as 0, and OrderBy is stable, so ties
                // keep the order of the box's "key" list. For example, indexes 2, blank and 1 show
                // as blank, 1, 2.
                foreach (ListBoxItem item in items.OrderBy(x => int.TryParse(Utility.GetData(Convert.ToString(x.Tag), "index"), out int index) ? index : 0))
                {
                    this.lbMain.Items.Add(item);
                }
            }
            catch
            {
                MessageBox.Show("Boxの読み取りで例外が発生しました。",
                        "例外発生", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// 終了処理（表示位置の保存）
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Stored as "Left,Top" for the next InitializeSettingData. SetData reports a
                // failed write by returning false, not by throwing, so that case never reaches the
                // message below.
                Utility.SetData(this.MyBoxSection, "boxpoint", this.Left + "," + this.Top);
            }
            catch
            {
                MessageBox.Show("終了処理で例外が発生しました。",
                        "例外発生", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
            finally
            {
                // Detached in finally so the handlers added in the constructor are removed even
                // when saving the position fails.
                this.SetEvent(false);
            }
            base.OnClosing(e);
            GC.Collect();
        }

        /// <summary>
        /// Key押下時の処理（ショートカットキー）
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The list stays disabled while whichever action the key starts is running. Afterwards
            // every key, listed or not, is marked handled.
            this.lbMain.IsEnabled = false;

            switch (e.Key)
            {
                case Key.Insert:        // 挿入キー：アイテムの追加

                    this.ShowUpdateWindow("", "i");
                    break;
                case Key.F2:            // F2：選択したアイテムの修正

                    if (this.lbMain.SelectedItems.Count <= 0) { break; }
                    // With several items selected, F2 edits only SelectedItem, the first one
                    // selected.
                    this.ShowUpdateWindow(Convert.ToString(((ListBoxItem)this.lbMain.SelectedItem).Tag), "u");
                    break;
                case Key.Delete:        // Delete：選択したアイテムの削除

                    if (this.lbMain.SelectedItems.Count <= 0) { break; }
                    MessageBoxResult mRtn;
                    // Cancel is the default result, so dismissing the question without choosing OK
                    // deletes nothing.
                    mRtn = MessageBox.Show("削除しますか？", "削除確認",
                            MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                    if (mRtn == MessageBoxResult.OK)
                    {
                        this.DeleteItems();
                        this.InitializeSettingData();
                    }
                    break;
                case Key.Return:        // Enter：選択したアイテムの起動

                    this.StartItems();
                    break;
                case Key.Escape:        // Escape：Boxを閉じる

                    this.Close();
                    break;
            }

            this.lbMain.IsEnabled = true;
            e.Handled = true;
            base.OnKeyDown(e);
        }

        /// <summary>
        /// ウィンドウ上でマウスの左ボタンクリック時の処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Lets the window be dragged by pressing the left button anywhere this event reaches
            // the window.
            this.DragMove();
            base.OnMouseLeftButtonDown(e);
            GC.Collect();
        }
        #endregion

        /// <summary>
        /// ×ボタンクリック時の処理（閉じる）
        /// </summary>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// リストボックスでのダブルクリック時の処理（アイテムの起動）
        /// </summary>
        private void lbMain_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.lbMain.IsEnabled = false;
                this.StartItems();
                this.lbMain.IsEnabled = true;
            }
        }

        #region 共通処理メソッド

        /// <summary>
        /// 選択中のアイテムの起動
        /// </summary>
        private void StartItems()
        {
            // Items start in selection order. An item whose path is empty or fails to start is
            // skipped silently, because StartExec only returns false.
            foreach (string temp in Utility.GetBoxInfo(this.lbMain))
            {
                Utility.StartExec(temp);
            }
        }

        /// <summary>
        /// アイテムの追加・修正ウィンドウの表示（true で閉じたら再読み込み）
        /// </summary>
        /// <param name="section">アイテムのセクション（追加時は空）</param>
        /// <param name="umode">"i":追加 "u":修正</param>
        private void ShowUpdateWindow(string section, string umode)
        {
            // The item count plus one is passed as the proposed index, so a box with 3 items
            // offers "4". An empty item section goes with mode "i", and the box's name is passed
            // along.
            UpdateWindow uWin = new UpdateWindow(this.MyBoxSection, section
                                    , Convert.ToString(this.lbMain.Items.Count + 1), umode, "item", this.txtbName.Text);
            // ShowDialog returns a nullable bool, and the list is reread only when it is true.
            if ((bool)uWin.ShowDialog())
            {
                this.InitializeSettingData();
            }
        }

        /// <summary>
        /// 選択中のアイテムの削除（セクションと Box の "key" から）
        /// </summary>
        private void DeleteItems()
        {
            try
            {
                // The box's "key" value is a comma-separated list of item sections, such as
                // "item1,item2,item3".
                List<string> keys = Utility.GetData(this.MyBoxSection, "key").Split(',').ToList();
                foreach (string temp in Utility.GetBoxInfo(this.lbMain))
                {
                    // An empty key makes SetData remove the item's whole section.
                    Utility.SetData(temp, "", "");
                    // Remove drops only the first occurrence, so deleting item2 from the example
                    // leaves "item1,item3", which is written back once after the loop.
                    keys.Remove(temp);
                }
                Utility.SetData(this.MyBoxSection, "key", string.Join(",", keys));
            }
            catch
            {
                MessageBox.Show("アイテムの削除で例外が発生しました。",
                        "例外発生", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// イベント追加・削除処理
        /// </summary>
        /// <param name="_bl">true:追加 false:削除</param>
        private void SetEvent(bool _bl)
        {
            if (_bl)
            {
                // イベント追加
                this.btnExit.Click += new RoutedEventHandler(this.btnExit_Click);
                this.lbMain.MouseDoubleClick += new MouseButtonEventHandler(this.lbMain_MouseDoubleClick);
            }
            else
            {
                // イベント削除
                this.btnExit.Click -= new RoutedEventHandler(this.btnExit_Click);
                // Removing with a new delegate works because delegates compare equal by target and
                // method.
                this.lbMain.MouseDoubleClick -= new MouseButtonEventHandler(this.lbMain_MouseDoubleClick);
            }
        }
        #endregion
    }
}
