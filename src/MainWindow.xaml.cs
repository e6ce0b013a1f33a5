/*
 * Runs the main launcher window. It reads option values through Utility to set colour, opacity,
 * position, topmost and sizing. It then builds a list of up to 12 box entries from sections whose
 * names start with "box", ordered by each section's index value. Keys, buttons, double-click and
 * drag-and-drop let the user add, edit, delete, reorder and open boxes; each opened box is a
 * BoxWindow owned by this window and matched by its section name. Every reload of the list first
 * writes the on-screen order back as index values, and closing does the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace GadLaun
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 初期化

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            // InitializeComponent has to run first because both init steps below read and set
            // named elements such as rMain and lbMain.
            InitializeComponent();
            // The list is built only when settings load without an exception; on failure the
            // window shows with no items and SetEvent(true) is never reached.
            if (InitializeSettingData())
            {
                InitializeListBoxItems();
            }
        }

        /// <summary>
        /// 初期処理：オプションセットの読み込み
        /// </summary>
        private bool InitializeSettingData()
        {
            // Returns true unless anything in the try throws; a false result tells the constructor
            // to skip building the list.
            bool ret = true;
            try
            {
                string strvalue = "";
                string[] values;
                int intvalue = 0;
                double dblvalue = 0.0;

                // The remember-point flag is kept in Utility.opt_rmb_point so OnClosing can later
                // decide whether to write the window position back.
                Utility.opt_rmb_point = Utility.GetData("option", "rememberpoint");
                this.rMain.Fill = Utility.SetBackForeColor("Back", "option", "color");
                this.lbMain.Foreground = Utility.SetBackForeColor("Fore", "option", "fore");
                // Opacity is applied only when the stored text parses as a double; otherwise the
                // window keeps its default. The same option is reapplied each time the window
                // loses focus.
                strvalue = Utility.GetData("option", "opacity");
                if (double.TryParse(strvalue, out dblvalue))
                {
                    this.Opacity = dblvalue;
                }
                // With the flag "1" the window is placed from the stored listpoint, so "120,80"
                // gives Left 120 and Top 80; any other value centres it on screen.
                if (Utility.opt_rmb_point == "1")
                {
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    strvalue = Utility.GetData("option", "listpoint");
                    if (!string.IsNullOrEmpty(strvalue))
                    {
                        values = strvalue.Split(',');
                        // Anything other than exactly two comma-separated parts is ignored. Each
                        // coordinate is set only if it parses, so one bad number leaves just that
                        // side at its default.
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
                    }
                }
                else
                {
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }

                Utility.opt_topmost = Utility.GetData("option", "topmost");
                // Topmost is true only for the exact string "1".
                this.Topmost = (Utility.opt_topmost == "1") ? true : false;

                // Sizing is first reset to Manual with a fixed 170 by 175 size, and only then is
                // the stored sizetocontent option converted and applied, so the window starts from
                // that base size whatever the option resolves to.
                this.SizeToContent = System.Windows.SizeToContent.Manual;
                this.Width = 170;
                this.Height = 175;
                strvalue = Utility.GetData("option", "sizetocontent");
                this.SizeToContent = Utility.GetSizeToContent(strvalue);
            }
            catch
            {
                // Any failure above ends up here; the error is shown and false is returned.
                MessageBox.Show("初期読み取りで例外が発生しました。",
                        "例外発生", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 初期処理：リストボックスセット
        /// </summary>
        private void InitializeListBoxItems()
        {
            // Rebuilds lbMain from the stored sections; it runs at start-up and again after each
            // accepted insert or update dialog.
            try
            {
                string strvalue = "";
                int intvalue = 0;
                int insert_point = 0;
                ListBoxItem item = null;
                // Length of the "box" prefix, used to test each section name.
                int boxlen = "box".Length;

                // BeginInit and EndInit bracket the rebuild; EndInit sits in finally so it runs
                // even when the rebuild throws.
                this.lbMain.BeginInit();

                // Handlers are detached before Items.Clear so the per-item MouseMove and DragEnter
                // handlers come off the old items while they are still listed. SetEvent(true) in
                // finally attaches them to the new items and reattaches the window and button
                // handlers, so each stays attached once.
                this.SetEvent(false);

                this.lbMain.Items.Clear();

                Utility.section_id = Utility.GetSection();
                // One slot per section read, so the slot array is never shorter than the number of
                // box sections.
                ListBoxItem[] item_tmps = new ListBoxItem[Utility.section_id.Length];

                foreach (string temp in Utility.section_id)
                {
                    // Only sections whose names begin with "box" become entries.
                    if (!string.IsNullOrEmpty(temp) && (temp.Substring(0, boxlen) == "box"))
                    {
                        item = new ListBoxItem();
                        item.Content = Utility.GetData(temp, "name");
                        item.Height = 25;
                        // The section name is kept in Tag; saving the order, opening, editing and
                        // deleting all find the box through it.
                        item.Tag = temp;
                        strvalue = Utility.GetData(temp, "index");

                        if (int.TryParse(strvalue, out intvalue))
                        {
                            // The stored index is 1-based, so index 3 lands in slot 2. An index of
                            // 0, or one larger than the number of sections, throws and is handled
                            // by the catch below, leaving the list empty.
                            insert_point = intvalue - 1;
                        }
                        item_tmps[insert_point] = item;
                    }
                }

                // Slots are read in order, so gaps left by unused indexes are closed up; the
                // counter is reused to add at most 12 entries.
                insert_point = 0;
                foreach (ListBoxItem temp in item_tmps)
                {
                    if (temp != null && insert_point < 12)
                    {
                        this.lbMain.Items.Add(temp);
                        ++insert_point;
                    }
                }
            }
            catch
            {
                // The error is shown but not passed on; the finally block still reattaches events
                // and ends the init.
                MessageBox.Show("Boxの読み取りで例外が発生しました。",
                        "例外発生", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
            finally
            {
                this.SetEvent(true);
                this.lbMain.EndInit();
            }
        }

        /// <summary>
        /// アクティベート時の処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnActivated(EventArgs e)
        {
            // The window is fully opaque while active; OnDeactivated restores the configured
            // opacity.
            this.Opacity = 1.0;
            base.OnActivated(e);
        }

        /// <summary>
        /// 非アクティベート時の処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDeactivated(EventArgs e)
        {
            // The option is reread from storage each time, so a value saved in the option dialog
            // takes effect at the next deactivation. If it does not parse, the opacity stays as it
            // is.
            string strvalue = Utility.GetData("option", "opacity");
            double dblvalue = 1.0;

            if (double.TryParse(strvalue, out dblvalue))
            {
                this.Opacity = dblvalue;
            }
            base.OnDeactivated(e);
            GC.Collect();
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Closing saves state in this order: the position if remembered, then every owned box
            // window is closed, then each list entry's position is written as its index.
            try
            {
                int sort_id = 1;
                WindowCollection wc = this.OwnedWindows;
                if (Utility.opt_rmb_point == "1")
                {
                    // Saved as "Left,Top", the two-part form InitializeSettingData splits on the
                    // comma.
                    Utility.SetData("option", "listpoint", this.Left + "," + this.Top);
                }
                // Each box window is hidden before it is closed.
                foreach (Window wd in wc)
                {
                    if (wd != null)
                    {
                        wd.Hide();
                        wd.Close();
                    }
                }
                // The current on-screen order, including any drag reordering, becomes the index
                // values 1, 2, 3 and onward that InitializeListBoxItems sorts by next time.
                foreach (ListBoxItem item in this.lbMain.Items)
                {
                    if ((item.Tag != null) && (
                            Utility.SetData(Convert.ToString(item.Tag), "index", Convert.ToString(sort_id)) == false
                        ))
                    {
                        // The first failed write stops the loop, so entries after it keep their
                        // old index values.
                        MessageBox.Show("終了処理で例外が発生しました。",
                                "例外発生", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        break;
                    }
                    ++sort_id;
                }
            }
            catch
            {
                MessageBox.Show("終了処理で例外が発生しました。",
                        "例外発生", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
            finally
            {
                // Handlers are detached whether or not saving succeeded.
                this.SetEvent(false);
            }
            base.OnClosing(e);
            GC.Collect();
        }

        /// <summary>
        /// Key押下時の処理（ショートカットキー）
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            Key key = e.Key;
            // The list is disabled while a key is handled, including while any dialog opened here
            // is up, and is enabled again afterwards.
            this.lbMain.IsEnabled = false;

            switch (key)
            {
                case Key.Insert:        // 挿入キー：新規登録ウィンドウの表示

                    // The list holds at most 12 boxes, matching the cap applied when it is built.
                    if (this.lbMain.Items.Count == 12) { break; }
                    // Insert mode "i" gets no section and the next position, for example "5" when
                    // four boxes are listed.
                    UpdateWindow uWin = new UpdateWindow(""
                                            , Convert.ToString(this.lbMain.Items.Count + 1), "i", "box", "");
                    // ShowDialog returns bool?, cast here; only an accepted dialog triggers a
                    // reload. The order is saved first so the current positions, not the older
                    // stored ones, decide where entries land when InitializeListBoxItems rereads
                    // them.
                    if ((bool)uWin.ShowDialog())
                    {
                        this.SaveIndex();
                        this.InitializeListBoxItems();
                    }
                    break;
                case Key.F2:            // F2：修正・削除ウィンドウの表示

                    if (this.lbMain.SelectedItems.Count <= 0) { break; }
                    ListBoxItem item = (ListBoxItem)this.lbMain.SelectedItem;
                    // Update mode "u" passes the selected entry's section name from its Tag.
                    UpdateWindow um = new UpdateWindow(Convert.ToString(item.Tag)
                                            , Convert.ToString(this.lbMain.Items.Count + 1), "u", "box", "");
                    if ((bool)um.ShowDialog())
                    {
                        this.SaveIndex();
                        this.InitializeListBoxItems();
                        // After the reload, the owned box windows are passed to
                        // Utility.SetBoxInfo.
                        Utility.SetBoxInfo(this.OwnedWindows);
                    }
                    break;
                case Key.F3:            // F3：一括検索ウィンドウの表示

                    SearchWindow sWin = new SearchWindow();
                    sWin.ShowDialog();
                    break;
                case Key.Delete:        // Delete：選択したBoxの削除

                    if (this.lbMain.SelectedItems.Count <= 0) { break; }
                    MessageBoxResult mRtn;
                    mRtn = MessageBox.Show("削除しますか？", "削除確認",
                            MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                    if (mRtn == MessageBoxResult.OK)
                    {
                        if (this.DeleteBoxs(this.lbMain))
                        {
                            // Runs only when DeleteBoxs reports success. Entries are removed one
                            // at a time through SelectedItems[0] because removing an item also
                            // drops it from SelectedItems; the loop ends when nothing is selected.
                            while (this.lbMain.SelectedItems.Count > 0)
                            {
                                this.lbMain.Items.Remove(this.lbMain.SelectedItems[0]);
                            }
                        }
                    }
                    break;
                case Key.Return:        // Enter：選択したBoxの開く

                    if (this.lbMain.SelectedItems.Count <= 0) { break; }
                    // Utility.GetBoxInfo turns the selection into the list of section names that
                    // ViewBox opens or brings forward.
                    this.ViewBox(Utility.GetBoxInfo(this.lbMain));
                    break;
                case Key.Escape:        // Escape：タスクバーアイコンを最小化に

                    this.WindowState = WindowState.Minimized;
                    break;
            }

            this.lbMain.IsEnabled = true;
            // Marking the key handled stops it from being processed further as it routes on.
            e.Handled = true;
            base.OnKeyDown(e);
        }

        /// <summary>
        /// メインウィンドウ上でマウスの左ボタンクリック時の処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // DragMove lets the window be moved by a left press on any area that passes the press
            // up to the window.
            this.DragMove();
            base.OnMouseLeftButtonDown(e);
            GC.Collect();
        }
        #endregion

        /// <summary>
        /// Loaded時の処理（起動時のBox表示）
        /// </summary>
        private void wMain_Loaded(object sender, RoutedEventArgs e)
        {
            // At load, only boxes whose iniview value is "1" are opened.
            List<string> id_list = new List<string>();
            string strvalue = "";

            foreach (ListBoxItem item in this.lbMain.Items)
            {
                if (item.Tag != null)
                {
                    strvalue = Utility.GetData(Convert.ToString(item.Tag), "iniview");
                    if (strvalue == "1")
                    {
                        id_list.Add(Convert.ToString(item.Tag));
                    }
                }
            }
            // By the time Loaded fires, the constructor has already filled the list.
            this.ViewBox(id_list);
            GC.Collect();
        }

        /// <summary>
        /// ListBoxItemの押下状態でのマウス移動時の処理
        /// </summary>
        private void lbItem_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The item itself is the drag data, which lbItem_DragEnter reads back by type.
                // DoDragDrop does not return until the drag ends.
                DragDrop.DoDragDrop((ListBoxItem)sender, sender, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// ListBoxItemのドラッグ中のマウスポインタ移動時の処理
        /// </summary>
        private void lbItem_DragEnter(object sender, DragEventArgs e)
        {
            // GetData returns null when the drag carries no ListBoxItem, and then nothing moves.
            ListBoxItem _srcListBoxItem = (ListBoxItem)e.Data.GetData(typeof(ListBoxItem));
            if (_srcListBoxItem != null)
            {
                ListBoxItem _dstListBoxItem = (ListBoxItem)sender;
                // The target index is read before the dragged item is removed, so the dragged item
                // takes the target's old index. In A, B, C, D, dragging A onto C gives index 2;
                // removal leaves B, C, D, and insertion yields B, C, A, D. Dragging C onto A
                // yields C, A, B, D. The new order is stored only by SaveIndex or on closing.
                int insertIdx = this.lbMain.Items.IndexOf(_dstListBoxItem);
                this.lbMain.Items.Remove(_srcListBoxItem);
                this.lbMain.Items.Insert(insertIdx, _srcListBoxItem);
            }
            GC.Collect();
        }

        /// <summary>
        /// ＋ボタンクリック時の処理（一括検索）
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchWindow sWin = new SearchWindow();
            sWin.ShowDialog();
        }

        /// <summary>
        /// ×ボタンクリック時の処理（終了）
        /// </summary>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Close runs OnClosing, which saves position and order and closes the box windows.
            this.Hide();
            this.Close();
        }

        /// <summary>
        /// －ボタンクリック時の処理（タスクバーへ最小化）
        /// </summary>
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// □ボタンクリック時の処理（オプション）
        /// </summary>
        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On OK the colour, topmost and sizing options are reread and applied again, and
                // the owned boxes are passed to Utility.SetBoxInfo.
                OptionWindow ow = new OptionWindow();
                if ((bool)ow.ShowDialog())
                {
                    string strvalue = "";
                    Utility.opt_rmb_point = Utility.GetData("option", "rememberpoint");
                    if (Utility.opt_rmb_point == "1")
                    {
                        this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        this.WindowStartupLocation = WindowStartupLocation.Manual;
                    }
                    Utility.opt_topmost = Utility.GetData("option", "topmost");
                    this.Topmost = (Utility.opt_topmost == "1") ? true : false;
                    this.rMain.Fill = Utility.SetBackForeColor("Back", "option", "color");
                    this.lbMain.Foreground = Utility.SetBackForeColor("Fore", "option", "fore");
                    this.SizeToContent = System.Windows.SizeToContent.Manual;
                    this.Width = 170;
                    this.Height = 175;
                    strvalue = Utility.GetData("option", "sizetocontent");
                    this.SizeToContent = Utility.GetSizeToContent(strvalue);
                    Utility.SetBoxInfo(this.OwnedWindows);
                }
            }
            catch
            {
                MessageBox.Show("オプションで例外が発生しました。",
                        "例外発生", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// □ボタンクリック時の処理（一括表示）
        /// </summary>
        private void btnAllView_Click(object sender, RoutedEventArgs e)
        {
            // Works as a toggle and disables the button meanwhile. If as many windows are owned as
            // there are entries, all of them are closed; otherwise every listed box is opened, and
            // ones already open are just activated. With three entries and one box open, the other
            // two are opened.
            this.btnAllView.IsEnabled = false;
            WindowCollection wc = this.OwnedWindows;
            if (wc.Count == this.lbMain.Items.Count)
            {
                foreach (Window wd in wc)
                {
                    if (wd != null)
                    {
                        wd.Hide();
                        wd.Close();
                    }
                }
            }
            else
            {
                List<string> id_list = new List<string>();
                foreach (ListBoxItem item in this.lbMain.Items)
                {
                    if (item.Tag != null)
                    {
                        id_list.Add(Convert.ToString(item.Tag));
                    }
                }
                this.ViewBox(id_list);
            }
            this.btnAllView.IsEnabled = true;
            GC.Collect();
        }

        /// <summary>
        /// □ボタンクリック時の処理（挿入）
        /// </summary>
        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            // Same insert path as the Insert key, including the 12-entry limit.
            if (this.lbMain.Items.Count == 12) { return; }
            this.lbMain.IsEnabled = false;

            UpdateWindow uWin = new UpdateWindow("", Convert.ToString(this.lbMain.Items.Count + 1), "i", "box", "");
            if ((bool)uWin.ShowDialog())
            {
                this.SaveIndex();
                this.InitializeListBoxItems();
            }

            this.lbMain.IsEnabled = true;
        }

        /// <summary>
        /// □ボタンクリック時の処理（修正）
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Same as F2: it needs a selection and opens the dialog in "u" mode for the first
            // selected entry's section.
            if (this.lbMain.SelectedItems.Count > 0)
            {
                this.lbMain.IsEnabled = false;

                ListBoxItem item = (ListBoxItem)this.lbMain.SelectedItem;
                UpdateWindow um = new UpdateWindow(Convert.ToString(item.Tag)
                                        , Convert.ToString(this.lbMain.Items.Count + 1), "u", "box", "");
                if ((bool)um.ShowDialog())
                {
                    this.SaveIndex();
                    this.InitializeListBoxItems();
                    Utility.SetBoxInfo(this.OwnedWindows);
                }

                this.lbMain.IsEnabled = true;
            }
        }

        /// <summary>
        /// □ボタンクリック時の処理（削除）
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Same as the Delete key: after confirmation, DeleteBoxs handles the stored data, and
            // the selected entries are removed only if that succeeded.
            if (this.lbMain.SelectedItems.Count > 0)
            {
                this.lbMain.IsEnabled = false;

                MessageBoxResult mRtn;
                mRtn = MessageBox.Show("削除しますか？", "削除確認",
                        MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (mRtn == MessageBoxResult.OK)
                {
                    if (this.DeleteBoxs(this.lbMain))
                    {
                        while (this.lbMain.SelectedItems.Count > 0)
                        {
                            this.lbMain.Items.Remove(this.lbMain.SelectedItems[0]);
                        }
                    }
                }

                this.lbMain.IsEnabled = true;
            }
        }

        /// <summary>
        /// リストボックスでのダブルクリック時の処理（Boxを開く）
        /// </summary>
        private void lbMain_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens boxes only on a left double-click with a selection.
            if ((e.LeftButton == MouseButtonState.Pressed) && (this.lbMain.SelectedItems.Count > 0))
            {
                this.lbMain.IsEnabled = false;
                this.ViewBox(Utility.GetBoxInfo(this.lbMain));
                this.lbMain.IsEnabled = true;
            }
        }

        #region 共通処理メソッド

        /// <summary>
        /// リストボックス選択中のBoxの削除
        /// </summary>
        private bool DeleteBoxs(ListBox _lb)
        {
            // Returns false if any step throws; the caller then leaves the entries in the list.
            bool ret = true;
            string comp_key = "";
            List<string> item_keys = new List<string>();
            WindowCollection wc = this.OwnedWindows;
            try
            {
                // For each selected entry, its key value is split on commas into item_keys and any
                // open box window for its section is closed. The section and each name in
                // item_keys are then passed to Utility.SetData with an empty key and value.
                foreach (ListBoxItem item in _lb.SelectedItems)
                {
                    comp_key = Convert.ToString(item.Tag);

                    item_keys.AddRange(Utility.GetData(comp_key, "key").Split(','));
                    // Every owned window is treated as a BoxWindow and matched on MyBoxSection.
                    foreach (BoxWindow bw in wc)
                    {
                        if (!string.IsNullOrEmpty(comp_key))
                        {
                            if (comp_key == bw.MyBoxSection)
                            {
                                bw.Hide();
                                bw.Close();
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(comp_key))
                    {
                        Utility.SetData(comp_key, "", "");
                    }
                    foreach (string temp in item_keys)
                    {
                        if (!string.IsNullOrEmpty(temp))
                        {
                            Utility.SetData(temp, "", "");
                        }
                    }
                }
            }
            catch
            {
                MessageBox.Show("Boxの削除で例外が発生しました。",
                        "例外発生", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Box表示
        /// </summary>
        private void ViewBox(List<string> _list)
        {
            // Opens a BoxWindow owned by this window for each section name, unless one is already
            // open for it; that existing window is activated instead.
            WindowCollection wc = this.OwnedWindows;
            int owned_num = wc.Count;
            bool id_search = false;

            // With no owned windows there is nothing to match, so empty names are skipped and a
            // window is created for each of the rest.
            if (owned_num == 0)
            {
                foreach (string val in _list)
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        BoxWindow boxWin = new BoxWindow(val);
                        boxWin.Owner = this;
                        boxWin.Show();
                    }
                }
            }
            else
            {
                foreach (string val in _list)
                {
                    id_search = false;
                    foreach (BoxWindow bw in wc)
                    {
                        if (!string.IsNullOrEmpty(val) && (val == bw.MyBoxSection))
                        {
                            id_search = true;
                            bw.Activate();
                            break;
                        }
                    }
                    if (id_search == false)
                    {
                        BoxWindow boxWin = new BoxWindow(val);
                        boxWin.Owner = this;
                        boxWin.Show();
                    }
                }
            }
        }

        /// <summary>
        /// 並び順の保存処理
        /// </summary>
        private bool SaveIndex()
        {
            // Writes 1, 2, 3 and onward in list order as each entry's index. The counter advances
            // even for an entry with no Tag, so the numbers always mirror list position. It stops
            // and returns false at the first failed write.
            int sort_id = 1;
            bool ret = true;
            foreach (ListBoxItem item in this.lbMain.Items)
            {
                if ((item.Tag != null) && (
                        Utility.SetData(Convert.ToString(item.Tag), "index", Convert.ToString(sort_id)) == false
                    ))
                {
                    ret = false;
                    break;
                }
                ++sort_id;
            }
            return ret;
        }

        /// <summary>
        /// イベント追加・削除処理
        /// </summary>
        /// <param name="_bl">true:追加 false:削除</param>
        private void SetEvent(bool _bl)
        {
            // Both branches build new delegates, and removal still works because delegates compare
            // equal by target and method. Calling with true twice without a false between would
            // attach each handler twice.
            if (_bl)
            {
                // イベント追加
                this.wMain.Loaded += new RoutedEventHandler(this.wMain_Loaded);
                this.btnSearch.Click += new RoutedEventHandler(this.btnSearch_Click);
                this.btnExit.Click += new RoutedEventHandler(this.btnExit_Click);
                this.btnMinimize.Click += new RoutedEventHandler(this.btnMinimize_Click);
                this.btnOption.Click += new RoutedEventHandler(this.btnOption_Click);
                this.btnAllView.Click += new RoutedEventHandler(this.btnAllView_Click);
                this.btnInsert.Click += new RoutedEventHandler(this.btnInsert_Click);
                this.btnUpdate.Click += new RoutedEventHandler(this.btnUpdate_Click);
                this.btnDelete.Click += new RoutedEventHandler(this.btnDelete_Click);
                this.lbMain.MouseDoubleClick += new MouseButtonEventHandler(this.lbMain_MouseDoubleClick);
                // Drag handlers go on the items themselves, so they reach only the items present
                // when this runs.
                foreach (ListBoxItem item in lbMain.Items)
                {
                    item.MouseMove += new MouseEventHandler(this.lbItem_MouseMove);
                    item.DragEnter += new DragEventHandler(this.lbItem_DragEnter);
                }
            }
            else if (!_bl)
            {
                // イベント削除
                this.wMain.Loaded -= new RoutedEventHandler(this.wMain_Loaded);
                this.btnSearch.Click -= new RoutedEventHandler(this.btnSearch_Click);
                this.btnExit.Click -= new RoutedEventHandler(this.btnExit_Click);
                this.btnMinimize.Click -= new RoutedEventHandler(this.btnMinimize_Click);
                this.btnOption.Click -= new RoutedEventHandler(this.btnOption_Click);
                this.btnAllView.Click -= new RoutedEventHandler(this.btnAllView_Click);
                this.btnInsert.Click -= new RoutedEventHandler(this.btnInsert_Click);
                this.btnUpdate.Click -= new RoutedEventHandler(this.btnUpdate_Click);
                this.btnDelete.Click -= new RoutedEventHandler(this.btnDelete_Click);
                this.lbMain.MouseDoubleClick -= new MouseButtonEventHandler(this.lbMain_MouseDoubleClick);
                foreach (ListBoxItem item in lbMain.Items)
                {
                    item.MouseMove -= new MouseEventHandler(this.lbItem_MouseMove);
                    item.DragEnter -= new DragEventHandler(this.lbItem_DragEnter);
                }
            }
        }
        #endregion
    }
}
