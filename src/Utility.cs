/*
 * Keeps every setting in a setting.ini file beside the program, made of "[section]" header lines
 * each followed by "key=value" lines, and adds display-text, launch, shortcut and version helpers.
 * Each GetData or SetData call rereads the whole file through ReadIni, finds the section's line
 * range with FindSection and the key's line with FindKey. SetData then writes the whole file back,
 * so nothing is cached between calls. Boxes and items are sections named by kind plus a number,
 * which getMaxSectionId hands out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using IWshRuntimeLibrary;

namespace GadLaun
{
    /// <summary>
    /// 共通処理（設定ファイル・表示文字列・アイテム起動・ショートカット・バージョン）
    /// </summary>
    public static partial class Utility
    {
        #region 変数
        /// <summary>
        /// 表示位置を記憶する（"1"：記憶する）
        /// </summary>
        public static string opt_rmb_point = "";

        /// <summary>
        /// 常に手前に表示する（"1"：手前に表示）
        /// </summary>
        public static string opt_topmost = "";

        /// <summary>
        /// 設定ファイルのセクション名一覧
        /// </summary>
        public static string[] section_id = new string[0];

        /// <summary>
        /// アイテムの画像名（先頭は画像未選択時に保存される名前）
        /// </summary>
        public static string[] strImages = { "gadlaun", "folder", "file" };

        /// <summary>
        /// 設定ファイル（プログラムのフォルダの setting.ini）
        /// </summary>
        private static string IniPath
        {
            // Built from the application base directory, so all code in the same process, the
            // tests included, resolves the same file.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setting.ini"); }
        }
        #endregion

        #region 設定ファイル
        /// <summary>
        /// 値の取得（ファイル・セクション・キーがなければ空文字）
        /// </summary>
        public static string GetData(string section, string key)
        {
            List<string> lines = ReadIni();
            int end = 0;
            int start = FindSection(lines, section, out end);
            int idx = FindKey(lines, start, end, key);
            // The value is everything after "key=", so "argument=/a=b c" read with key "argument"
            // gives "/a=b c". A missing file, section or key gives "" because FindSection and
            // FindKey return -1.
            return (idx < 0) ? "" : lines[idx].Substring(key.Length + 1);
        }

        /// <summary>
        /// 値の保存（キーが空ならセクションごと削除）
        /// </summary>
        /// <returns>false:ファイルに書き込めなかった</returns>
        public static bool SetData(string section, string key, string value)
        {
            try
            {
                List<string> lines = ReadIni();
                int end = 0;
                int start = FindSection(lines, section, out end);
                // An empty key deletes the section from its header up to the next header. If the
                // section is missing, nothing is removed, but the file is still written.
                if (string.IsNullOrEmpty(key))
                {
                    if (start >= 0)
                    {
                        lines.RemoveRange(start, end - start);
                    }
                }
                else if (start < 0)
                {
                    // A section not yet present is appended, with its first key, at the end of the
                    // file.
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                else
                {
                    int idx = FindKey(lines, start, end, key);
                    if (idx < 0)
                    {
                        // A new key goes in at end, the line just before the next header or the
                        // end of the file, so it stays inside its own section.
                        lines.Insert(end, key + "=" + value);
                    }
                    else
                    {
                        // An existing key is replaced in place, so writing it again never adds a
                        // second line.
                        lines[idx] = key + "=" + value;
                    }
                }
                // Encoding.UTF8 writes a byte-order mark, which ReadAllLines with the same
                // encoding skips, so the first header still matches exactly.
                File.WriteAllLines(IniPath, lines, Encoding.UTF8);
                return true;
            }
            catch
            {
                // Any failure, such as a directory standing at the file's path, gives false
                // instead of an exception.
                return false;
            }
        }

        /// <summary>
        /// セクション名の取得（ファイルの順）
        /// </summary>
        public static string[] GetSection()
        {
            List<string> names = new List<string>();
            foreach (string line in ReadIni())
            {
                if (IsSection(line))
                {
                    // Cuts off the brackets, so "[box1]" gives "box1".
                    names.Add(line.Substring(1, line.Length - 2));
                }
            }
            return names.ToArray();
        }

        /// <summary>
        /// 新しいセクション名の取得（"box"・"item" ＋ 最大番号＋1）
        /// </summary>
        public static string getMaxSectionId(string cont)
        {
            int max = 0;
            int no = 0;
            foreach (string name in GetSection())
            {
                // "box3" の "3" のように、種類名の後が数字だけのものを数える
                if (name.StartsWith(cont) && int.TryParse(name.Substring(cont.Length), out no) && no > max)
                {
                    max = no;
                }
            }
            return cont + Convert.ToString(max + 1);
        }

        /// <summary>
        /// 設定ファイルの全行（ファイルがなければ空）
        /// </summary>
        private static List<string> ReadIni()
        {
            // Each call returns a new list, which SetData edits and writes back.
            List<string> lines = new List<string>();
            if (File.Exists(IniPath))
            {
                lines.AddRange(File.ReadAllLines(IniPath, Encoding.UTF8));
            }
            return lines;
        }

        /// <summary>
        /// セクション行か
        /// </summary>
        private static bool IsSection(string line)
        {
            return line.StartsWith("[") && line.EndsWith("]");
        }

        /// <summary>
        /// セクションの開始行（なければ -1）と、その次のセクションの行（end）
        /// </summary>
        private static int FindSection(List<string> lines, string section, out int end)
        {
            // Only an exact line counts, with no trimming or case folding, and a duplicated
            // section resolves to its first header. For ["[box1]", "name=A", "[item1]"] and "box1"
            // this gives start 0 and end 2; a missing section gives -1 and end 0.
            int start = lines.IndexOf("[" + section + "]");
            end = (start < 0) ? 0 : start + 1;
            while (start >= 0 && end < lines.Count && !IsSection(lines[end]))
            {
                ++end;
            }
            return start;
        }

        /// <summary>
        /// セクション内のキーの行（なければ -1）
        /// </summary>
        private static int FindKey(List<string> lines, int start, int end, string key)
        {
            // A start of -1 skips the loop. The "=" must follow the key directly, so "colo" does
            // not find "color=Blue".
            for (int i = start + 1; start >= 0 && i < end; ++i)
            {
                if (lines[i].StartsWith(key + "="))
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        #region 表示文字列
        /// <summary>
        /// サイズ調整の表示文字列（"w"・"h"・"wh"）
        /// </summary>
        public static string GetSizeToContentString(string value)
        {
            switch (value)
            {
                case "w": return "幅";
                case "h": return "高さ";
                case "wh": return "幅と高さ";
                default: return "";
            }
        }

        /// <summary>
        /// 不透明度の表示文字列（"1"→"100%"、"0.9"→"90%"…"0.5"→"50%"）
        /// </summary>
        public static string GetOpacityString(string value)
        {
            // Only these exact strings map; "1.0" or "0.85" gives "".
            switch (value)
            {
                case "1": return "100%";
                case "0.9": return "90%";
                case "0.8": return "80%";
                case "0.7": return "70%";
                case "0.6": return "60%";
                case "0.5": return "50%";
                default: return "";
            }
        }
        #endregion

        #region 起動・ショートカット・バージョン
        /// <summary>
        /// アイテムの起動（パスを引数付きでシェルから開く）
        /// </summary>
        /// <returns>false:パスが空、または起動できなかった</returns>
        public static bool StartExec(string section)
        {
            string path = GetData(section, "path");
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            try
            {
                // A missing "argument" key passes an empty argument string. Shell execute lets the
                // path be a document or folder, which opens in its associated program.
                ProcessStartInfo psi = new ProcessStartInfo(path, GetData(section, "argument"));
                psi.UseShellExecute = true;
                Process.Start(psi);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ファイルのパス（ショートカットならリンク先）
        /// </summary>
        public static string GetLinkPath(FileInfo file)
        {
            // The extension check is case-sensitive, so a file ending in ".LNK" is returned as is.
            if (".lnk" == file.Extension)
            {
                IWshShortcut_Class shortcut = (IWshShortcut_Class)new IWshShell_Class().CreateShortcut(file.FullName);
                // A shortcut whose target cannot be read falls back to the .lnk file's own path.
                if (!string.IsNullOrEmpty(shortcut.TargetPath))
                {
                    return shortcut.TargetPath;
                }
            }
            return file.FullName;
        }

        /// <summary>
        /// バージョン情報（タイトル・バージョン・著作権）
        /// </summary>
        public static List<string> GetVersionInfo()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute title = asm.GetCustomAttribute<AssemblyTitleAttribute>();
            AssemblyCopyrightAttribute copyright = asm.GetCustomAttribute<AssemblyCopyrightAttribute>();
            List<string> ls = new List<string>();
            ls.Add((title != null) ? title.Title : "");
            ls.Add(Convert.ToString(asm.GetName().Version));
            ls.Add((copyright != null) ? copyright.Copyright : "");
            return ls;
        }
        #endregion
    }
}
