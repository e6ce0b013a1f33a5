// Windows Script Host (COM の IWshRuntimeLibrary) の代わりをする小さな実装です。
// COM のないところでもショートカットを読めるよう、.lnk ファイル（Shell Link バイナリ形式）を
// 自分で読み、リンク先（TargetPath）と引数（Arguments）だけを返します。
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// WshShell の代替（ショートカットの読み取りのみ）
    /// </summary>
    public class IWshShell_Class
    {
        /// <summary>
        /// ショートカットの読み込み
        /// </summary>
        /// <param name="PathLink">.lnk ファイルのパス</param>
        public object CreateShortcut(string PathLink)
        {
            // The WshShell shortcut object this imitates can also be saved and has further
            // properties such as WorkingDirectory and Description. This stub only parses an
            // existing file and offers TargetPath and Arguments.
            return new IWshShortcut_Class(PathLink);
        }
    }

    /// <summary>
    /// WshShortcut の代替（読み取り専用）
    /// </summary>
    public class IWshShortcut_Class
    {
        #region 定数
        // LinkFlags
        private const int HasLinkTargetIDList = 0x01;
        private const int HasLinkInfo = 0x02;
        private const int HasName = 0x04;
        private const int HasArguments = 0x20;
        private const int IsUnicode = 0x80;
        // LinkInfoFlags
        private const int VolumeIDAndLocalBasePath = 0x01;
        // ShellLinkHeader の大きさ
        private const int HeaderSize = 0x4C;
        #endregion

        /// <summary>
        /// コマンドライン引数（読めないときは空文字）
        /// </summary>
        public string Arguments { get; private set; }

        /// <summary>
        /// リンク先のパス（読めないときは空文字）
        /// </summary>
        public string TargetPath { get; private set; }

        /// <summary>
        /// コンストラクタ：ファイルを読み込む
        /// </summary>
        internal IWshShortcut_Class(string path)
        {
            try
            {
                this.Read(File.ReadAllBytes(path));
            }
            catch (Exception)
            {
                // ファイルがない、または途中で切れている
                this.Arguments = "";
                this.TargetPath = "";
            }
        }

        /// <summary>
        /// Shell Link の解析
        /// </summary>
        private void Read(byte[] data)
        {
            this.Arguments = "";
            this.TargetPath = "";
            if (data.Length < HeaderSize || BitConverter.ToInt32(data, 0) != HeaderSize)
            {
                return;
            }
            int flags = BitConverter.ToInt32(data, 20);
            bool unicode = (flags & IsUnicode) != 0;
            int pos = HeaderSize;

            // LinkTargetIDList は読み飛ばす
            if ((flags & HasLinkTargetIDList) != 0)
            {
                pos += 2 + BitConverter.ToUInt16(data, pos);
            }

            // LinkInfo：ローカルのベースパス＋共通のパス末尾がリンク先
            if ((flags & HasLinkInfo) != 0)
            {
                if ((BitConverter.ToInt32(data, pos + 8) & VolumeIDAndLocalBasePath) != 0)
                {
                    // ヘッダが 0x24 以上なら Unicode のオフセットがある
                    bool wide = BitConverter.ToInt32(data, pos + 4) >= 0x24;
                    int basePath = pos + BitConverter.ToInt32(data, pos + (wide ? 28 : 16));
                    int suffix = pos + BitConverter.ToInt32(data, pos + (wide ? 32 : 24));
                    this.TargetPath = ReadString(data, basePath, wide) + ReadString(data, suffix, wide);
                }
                pos += BitConverter.ToInt32(data, pos);
            }

            // StringData：名前、相対パス、作業フォルダ、引数の順に並ぶ
            for (int bit = HasName; bit <= HasArguments; bit <<= 1)
            {
                if ((flags & bit) == 0)
                {
                    continue;
                }
                int count = BitConverter.ToUInt16(data, pos) * (unicode ? 2 : 1);
                if (bit == HasArguments)
                {
                    this.Arguments = (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, pos + 2, count);
                }
                pos += 2 + count;
            }
        }

        /// <summary>
        /// NUL 終端の文字列を読む
        /// </summary>
        private static string ReadString(byte[] data, int start, bool wide)
        {
            int end = start;
            while (data[end] != 0 || (wide && data[end + 1] != 0))
            {
                end += wide ? 2 : 1;
            }
            return (wide ? Encoding.Unicode : Encoding.Default).GetString(data, start, end - start);
        }
    }
}
