/*
 * A WPF dialog that adds ("i") or edits ("u") one "box" or "item" record, read and written through
 * Utility.GetData and Utility.SetData by section name and key. The constructor stores the caller's
 * parameters, fills the controls from the stored section in update mode or reserves a section id
 * in add mode, and attaches the button handlers. Only the tab for the record type is usable and
 * selected. Enter, OK, Escape and Cancel all set DialogResult, which closes the dialog. OnClosing
 * then calls UpdateData only when DialogResult is true, and UpdateData picks the box or item
 * branch from whichever tab is selected.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using IWshRuntimeLibrary;

namespace GadLaun
{
    /// <summary>
    /// UpdateWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdateWindow : Window
    {
        #region "変数宣言"
        /// <summary>
        /// Section whose "key" value lists the item sections; only the item branch of UpdateData
        /// reads it. The five-argument constructor passes "" here.
        /// </summary>
        private string strPSection = "";
        private string strSection = "";
        /// <summary>
        /// Index value written to a newly added section; in update mode the stored "index" is kept
        /// instead.
        /// </summary>
        private string strMyIndex = "";
        /// <summary>
        /// "u" loads the existing section into the controls; "i" starts empty and assigns a new
        /// section id. Any other value leaves the title and tabs as they are in XAML.
        /// </summary>
        private string strUmode = "";
        /// <summary>
        /// "box" or "item"; chooses which tab is shown, and which key set getMaxSectionId is asked
        /// about in add mode.
        /// </summary>
        private string strCont = "";
        private string strBoxName = "";
        #endregion

        #region "共通メソッド"
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UpdateWindow(string _section, string _index, string _umode, string _cont, string _name)
            : this("", _section, _index, _umode, _cont, _name)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UpdateWindow(string _psection, string _section, string _index, string _umode, string _cont, string _name)
        {
            // InitializeComponent must run first, because InitializeSettingData and SetEvent use
            // the named controls it creates.
            InitializeComponent();

            //親セクション
            strPSection = _psection;
            //データ取得セクション
            strSection = _section;
            //インデックス
            strMyIndex = _index;
            //データ取得モード
            strUmode = _umode;
            //処理対象データ（"box", "item"）
            strCont = _cont;
            //ボックス名
            strBoxName = _name;
            //画面初期化
            InitializeSettingData();
            //イベントハンドラ設定
            SetEvent(true);
            //ガベージ
            System.GC.Collect();
        }
        #endregion

        #region "共通メソッド"
        /// <summary>
        /// 初期データ取得
        /// </summary>
        private void InitializeSettingData()
        {
            try
            {
                #region "変数宣言"
                int iNo = 0;
                string strLoadColor = "";
                string strLoadOpa = "";
                string strLoadSize = "";
                string strLoadIni = "";
                string strLoadImage ="";
                string strLoadFore = "";
                #endregion

                // Both colour lists use Utility.colorProps directly as ItemsSource, so a
                // SelectedIndex is also an index into colorProps; UpdateData relies on this to map
                // a selection back to a colour name.
                cmbBoxBackColor.ItemsSource = Utility.colorProps;
                cmbItemForeColor.ItemsSource = Utility.colorProps;

                #region "アイコン"
                // Images are added in Utility.strImages order, so cmbImage.SelectedIndex equals
                // the index in strImages; both the preselect loop below and UpdateData depend on
                // that order.
                foreach (string strIcon in Utility.strImages)
                {
                    StackPanel stpanBack = new StackPanel();
                    Image imgImage = new Image();
                    TextBlock tblText = new TextBlock();

                    imgImage.BeginInit();
                    // The relative URI resolves "Images\<name>.jpg" against the application's base
                    // location.
                    imgImage.Source = new BitmapImage(new Uri("Images\\" + strIcon + ".jpg", UriKind.Relative));
                    imgImage.Height = 25;
                    imgImage.EndInit();

                    tblText.BeginInit();
                    tblText.Text = strIcon;
                    tblText.VerticalAlignment = VerticalAlignment.Center;
                    tblText.Margin = new Thickness(5, 0, 0, 0);
                    tblText.EndInit();

                    stpanBack.BeginInit();
                    stpanBack.Orientation = Orientation.Horizontal;
                    stpanBack.Children.Add(imgImage);
                    stpanBack.Children.Add(tblText);
                    // Tag keeps the plain image name on each row, although selection and saving
                    // use the index rather than this Tag.
                    stpanBack.Tag = strIcon;
                    stpanBack.EndInit();

                    cmbImage.Items.Add(stpanBack);
                }
                #endregion

                #region "更新"
                // Every GetData call below reads from strSection as passed by the caller; the
                // section is not checked to exist.
                if ("u" == strUmode)
                {
                    txtbTitle.Text = "更新";

                    if ("box" == strCont)
                    {
                        tbBox.IsEnabled = true;
                        tbItem.Visibility = Visibility.Collapsed;
                        tbBox.IsSelected = true;

                        //ボックス名
                        txtBoxName.Text = Utility.GetData(strSection, "name");
                        //サイズ調整
                        strLoadSize = Utility.GetData(strSection, "sizetocontent");
                        //不透明度
                        strLoadOpa = Utility.GetData(strSection, "opacity");
                        //背景色
                        strLoadColor = Utility.GetData(strSection, "color");
                        #region "色"
                        iNo = 0;
                        // The saved background colour is preselected when "color" holds a value.
                        // Otherwise the ComboBox stays at -1, and saving then writes "Blue".
                        if (null != strLoadColor && "" != strLoadColor)
                        {
                            foreach (PropertyInfo pi in Utility.colorProps)
                            {
                                // Null entries still advance iNo, so the counter stays in step
                                // with the ComboBox rows that come from the same colorProps list.
                                if (null == pi)
                                {
                                    iNo++;
                                    continue;
                                }
                                if (strLoadColor == pi.Name)
                                {
                                    cmbBoxBackColor.SelectedIndex = iNo;
                                    break;
                                }
                                else
                                {
                                    iNo++;
                                }
                            }
                        }
                        #endregion
                        //幅
                        cmbBoxSize.Text = Utility.GetSizeToContentString(strLoadSize);
                        //画面端から始める
                        strLoadIni = Utility.GetData(strSection, "iniview");
                        // Only the exact text "1" checks the box; empty, null, "0" or any other
                        // value leaves it unchecked.
                        chkInitialize.IsChecked = (String.IsNullOrEmpty(strLoadIni)) ? false : ("1" == strLoadIni) ? true : false;
                        //不透明度
                        cmbOpacity.Text = Utility.GetOpacityString(strLoadOpa);
                    }
                    else if ("item" == strCont)
                    {
                        //名前
                        txtItemName.Text = Utility.GetData(strSection, "name");
                        //パス
                        txtItemPath.Text = Utility.GetData(strSection, "path");
                        //引数
                        txtItemArg.Text = Utility.GetData(strSection, "argument");
                        //画像
                        strLoadImage = Utility.GetData(strSection, "icon");
                        //フォントカラー
                        strLoadFore = Utility.GetData(strSection, "fore");
                        #region "色"
                        iNo = 0;
                        // Unlike the box colour, this search runs even when "fore" is empty; with
                        // no matching name the selection stays at -1, and saving then writes
                        // "Black".
                        foreach (PropertyInfo pi in Utility.colorProps)
                        {
                            if (null == pi)
                            {
                                iNo++;
                                continue;
                            }
                            if (strLoadFore == pi.Name)
                            {
                                cmbItemForeColor.SelectedIndex = iNo;
                                break;
                            }
                            else
                            {
                                iNo++;
                            }
                        }
                        #endregion
                        #region "画像"
                        iNo = 0;
                        // An empty "icon" skips the search and leaves cmbImage at -1, so saving
                        // writes "gadlaun".
                        if (!String.IsNullOrEmpty(strLoadImage))
                        {
                            foreach (string strImage in Utility.strImages)
                            {
                                // Empty names are counted but never matched, which keeps iNo
                                // aligned with the ComboBox rows added in the same order.
                                if (String.IsNullOrEmpty(strImage))
                                {
                                    iNo++;
                                    continue;
                                }
                                if (strLoadImage == strImage)
                                {
                                    cmbImage.SelectedIndex = iNo;
                                    break;
                                }
                                iNo++;
                            }
                        }
                        #endregion

                        // The box tab is collapsed so that tbItem is the selected tab, which sends
                        // UpdateData into the item branch.
                        tbBox.Visibility = Visibility.Collapsed;
                        tbItem.IsEnabled = true;
                        tbItem.IsSelected = true;
                    }
                }
                #endregion

                #region "追加"
                else if ("i" == strUmode)
                {
                    txtbTitle.Text = "追加";
                    // This id only exists during initialization; UpdateData asks getMaxSectionId
                    // again when it saves.
                    strSection = Utility.getMaxSectionId(strCont);
                    if ("box" == strCont)
                    {
                        tbBox.IsEnabled = true;
                        tbItem.Visibility = Visibility.Collapsed;
                        tbBox.IsSelected = true;
                    }
                    else if ("item" == strCont)
                    {
                        tbBox.Visibility = Visibility.Collapsed;
                        tbItem.IsEnabled = true;
                        tbItem.IsSelected = true;
                    }
                }
            #endregion
            }
            catch
            {
                // Any failure while filling the controls is reported, and the window still opens
                // with whatever was set before the exception.
                MessageBox.Show("初期読み取りで例外が発生しました。", "例外発生", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// 終了時の処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // DialogResult is a nullable bool, so closing with the title bar (null) or with
            // Cancel/Escape (false) skips the save.
            if (true == DialogResult)
            {
                UpdateData();
            }
            // Removing the handlers here pairs with SetEvent(true) in the constructor.
            SetEvent(false);
            base.OnClosing(e);
            GC.Collect();
        }

        /// <summary>
        /// マウスによるウィンドウ移動
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // DragMove moves the window with the mouse until the left button is released, so a
            // click anywhere that reaches this override drags the dialog.
            DragMove();
            base.OnMouseLeftButtonDown(e);
            GC.Collect();
        }

        /// <summary>
        /// キーによるウィンドウ操作
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Setting DialogResult closes a window shown with ShowDialog; closing runs
                    // OnClosing, which saves when the value is true.
                    DialogResult = true;
                    break;
                case Key.Escape:
                    DialogResult = false;
                    break;
                default:
                    break;
            }
            base.OnKeyDown(e);
        }
        #endregion

        #region "イベント"
        /// <summary>
        /// OKボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// パス参照
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnDialog_Click(object sender, RoutedEventArgs e)
        {
            #region "変数宣言"
            string strName = txtItemName.Text;
            string strPath = txtItemPath.Text;
            string strArgs = txtItemArg.Text;
            string s = "";
            #endregion

            #region "ファイル"
            if (true == rdbFile.IsChecked)
            {
                OpenFileDialog dialog = new OpenFileDialog();
                // With DereferenceLinks off, picking a shortcut returns the .lnk file itself, so
                // its arguments can be read below.
                dialog.DereferenceLinks = false;

                dialog.DefaultExt = "*.*";
                dialog.Filter = "全てのファイル(*.*)|*.*";

                if (true == dialog.ShowDialog())
                {
                    // The name shown to the user is the file name with its extension, e.g.
                    // "App.exe".
                    FileInfo sel = new FileInfo(dialog.FileName.Trim());
                    strName = sel.Name.Trim();
                    strPath = Utility.GetLinkPath(sel);
                    // The comparison is case-sensitive, so a file ending in ".LNK" keeps the
                    // arguments that were typed before.
                    if (".lnk" == sel.Extension)
                    {
                        IWshShell_Class wsh = new IWshShell_Class();
                        IWshShortcut_Class shortcut =  (IWshShortcut_Class)wsh.CreateShortcut(sel.FullName);
                        // CreateShortcut on an existing .lnk path loads that shortcut, so
                        // Arguments holds its stored command-line arguments.
                        strArgs = shortcut.Arguments;
                    }
                }
            }
            #endregion
            #region "フォルダ"
            else if (true == rdbFolder.IsChecked)
            {
                using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // ディレクトリの説明を指定する。
                    dialog.Description = "フォルダを指定してください。";

                    // 初期選択するディレクトリを指定する。
                    dialog.RootFolder = Environment.SpecialFolder.DesktopDirectory;

                    // The WinForms DialogResult enum is compared by its name text; any result
                    // other than OK leaves the fields unchanged.
                    s = Convert.ToString(dialog.ShowDialog());
                    if (s == "OK")
                    {
                        // The name is the last folder: for "C:\Tools\App", GetDirectoryName gives
                        // "C:\Tools", and removing "C:\Tools\" leaves "App".
                        strName = dialog.SelectedPath.Replace(System.IO.Path.GetDirectoryName(dialog.SelectedPath.Trim()) + "\\", "");
                        strPath = dialog.SelectedPath.Trim();
                        strArgs = "";
                    }
                }
            }
            #endregion

            // These lines run on every path, including a cancelled dialog or no radio button
            // checked, so the three text boxes are at least trimmed.
            txtItemName.Text = strName.Trim();
            txtItemPath.Text = strPath.Trim();
            txtItemArg.Text = strArgs.Trim();
        }

        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion

        #region "更新メソッド"
        /// <summary>
        /// データ更新
        /// </summary>
        private Boolean UpdateData()
        {
            #region "変数宣言"
            Boolean bl = true;
            #endregion
            #region "Box更新"
            // Only one tab is selectable, so this choice follows strCont as set during
            // initialization; with neither tab selected nothing is written and the method returns
            // true.
            if (true == tbBox.IsSelected)
            {
                #region "変数宣言"
                string strData = "";
                string strLoadBEnt = "";
                string strLoadIndex = "";
                string strBoxPoint = "";
                string strMode = "";
                string strLoadIni = "";
                string strOpa = "";
                #endregion

                try
                {
                    // A new box gets a fresh section id, the caller's index and a starting
                    // position of "0,0"; its "key" is written as an empty string.
                    if (strUmode == "i")
                    {
                        strSection = Utility.getMaxSectionId("box");
                        strLoadIndex = strMyIndex;
                        strBoxPoint = "0,0";
                    }
                    else
                    {
                        // In update mode key, index and boxpoint are read and written back
                        // unchanged, so this dialog never alters them.
                        strLoadBEnt = Utility.GetData(strSection, "key");
                        strLoadIndex = Utility.GetData(strSection, "index");
                        strBoxPoint = Utility.GetData(strSection, "boxpoint");
                    }

                    Utility.SetData(strSection, "key", strLoadBEnt);
                    Utility.SetData(strSection, "index", strLoadIndex);
                    strData = txtBoxName.Text;
                    // The empty check happens before Trim, so a name of only spaces is stored as
                    // an empty string.
                    if (String.IsNullOrEmpty(strData))
                    {
                        strData = "名前なし";
                    }
                    Utility.SetData(strSection, "name", strData.Trim());
                    if (-1 == cmbBoxBackColor.SelectedIndex)
                    {
                        strData = "Blue";
                    }
                    else
                    {
                        // Valid because colorProps is the ItemsSource of this ComboBox (see
                        // InitializeSettingData).
                        strData = Utility.colorProps[cmbBoxBackColor.SelectedIndex].Name;
                    }
                    Utility.SetData(strSection, "color", strData.Trim());
                    Utility.SetData(strSection, "boxpoint", strBoxPoint);
                    if (-1 == cmbBoxSize.SelectedIndex)
                    {
                        strMode = "w";
                    }
                    else
                    {
                        // The width and opacity choices are stored as the Tag of each ListBoxItem;
                        // a missing Tag falls back to "w" for width and "1" for opacity.
                        ListBoxItem tmpItem = (ListBoxItem)cmbBoxSize.SelectedItem;
                        strMode = (null != tmpItem.Tag) ? Convert.ToString(tmpItem.Tag) : "w";
                    }
                    Utility.SetData(strSection, "sizetocontent", strMode);
                    // A null IsChecked is not equal to false, so an indeterminate checkbox is
                    // saved as "1".
                    strLoadIni = (false == chkInitialize.IsChecked) ? "0" : "1";
                    Utility.SetData(strSection, "iniview", strLoadIni);
                    if (-1 == cmbOpacity.SelectedIndex)
                    {
                        strOpa = "1";
                    }
                    else
                    {
                        ListBoxItem tmpItem = (ListBoxItem)cmbOpacity.SelectedItem;
                        strOpa = (null != tmpItem.Tag) ? Convert.ToString(tmpItem.Tag) : "1";
                    }
                    Utility.SetData(strSection, "opacity", strOpa);
                }
                catch
                {
                    MessageBox.Show("設定ファイルへの書き込みで例外が発生しました。", "例外発生", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                    bl = false;
                }
            }
            #endregion
            #region "Item更新"
            else if (true == tbItem.IsSelected)
            {
                #region "変数宣言"
                string strData = "";
                string strLoadIndex = "";
                string strPSectionData = "";
                string strBEnt = "";
                string strLoadImage = "";
                #endregion
                try
                {
                    if (strUmode == "i")
                    {
                        strSection = Utility.getMaxSectionId("item");
                        strLoadIndex = strMyIndex;
                    }
                    else
                    {
                        strLoadIndex = Utility.GetData(strSection, "index");
                    }
                    strPSectionData = strPSection;
                    strBEnt = Utility.GetData(strPSectionData, "key");
                    // The parent's "key" is a comma-separated list of item sections: with "A,B"
                    // and a new section "C", it becomes "A,B,C". The test is a substring search,
                    // so a section whose text already appears anywhere in the list is not appended
                    // again.
                    if (strBEnt.IndexOf(strSection) < 0 && !String.IsNullOrEmpty(strBEnt))
                    {
                        strBEnt = strBEnt + "," + strSection;
                    }
                    else if (String.IsNullOrEmpty(strBEnt))
                    {
                        strBEnt = strSection;
                    }
                    // The parent list is written before the item's own values, so if a later
                    // SetData fails, the parent may already list this section.
                    Utility.SetData(strPSectionData, "key", strBEnt);
                    Utility.SetData(strSection, "index", strLoadIndex);
                    strData = txtItemName.Text;
                    if (String.IsNullOrEmpty(strData))
                    {
                        strData = "名前なし";
                    }
                    Utility.SetData(strSection, "name", strData.Trim());
                    Utility.SetData(strSection, "path", txtItemPath.Text.Trim());
                    Utility.SetData(strSection, "argument", txtItemArg.Text.Trim());
                    // Valid because cmbImage rows were added in strImages order; no selection
                    // saves "gadlaun".
                    if (-1 == cmbImage.SelectedIndex)
                    {
                        strLoadImage = "gadlaun";
                    }
                    else
                    {
                        strLoadImage = Utility.strImages[cmbImage.SelectedIndex];
                    }
                    Utility.SetData(strSection, "icon", strLoadImage);
                    if (-1 == cmbItemForeColor.SelectedIndex)
                    {
                        strData = "Black";
                    }
                    else
                    {
                        strData = Utility.colorProps[cmbItemForeColor.SelectedIndex].Name;
                    }
                    Utility.SetData(strSection, "fore", strData);
                }
                catch
                {
                    MessageBox.Show("設定ファイルへの書き込みで例外が発生しました。", "例外発生", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                    bl = false;
                }
            }
            #endregion
            // False means one of the SetData calls threw and the values may be only partly
            // written.
            return bl;
        }

        /// <summary>
        /// イベント定義
        /// </summary>
        /// <param name="_bl">定義か解除か</param>
        private void SetEvent(Boolean _bl)
        {
            #region "イベント定義"
            if (true == _bl)
            {
                btnOK.Click += new RoutedEventHandler(btnOK_Click);
                btnDialog.Click += new RoutedEventHandler(btnDialog_Click);
                btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
            }
            #endregion
            #region "イベント解放"
            else if (false == _bl)
            {
                // A new delegate for the same instance and method compares equal to the one added
                // in SetEvent(true), so this removes the earlier subscription.
                btnOK.Click -= new RoutedEventHandler(btnOK_Click);
                btnDialog.Click -= new RoutedEventHandler(btnDialog_Click);
                btnCancel.Click -= new RoutedEventHandler(btnCancel_Click);
            }
            #endregion
        }
        #endregion
    }
}
