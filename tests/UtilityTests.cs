/*
 * xUnit tests that drive Utility against the real setting.ini in the test's base directory, the
 * same file Utility resolves. Each test starts with no such file: the constructor calls Dispose to
 * clear leftovers, then makes a private temp folder that Dispose removes afterwards. The tests
 * cover writing and reading values, removing sections, new section numbers, missing data, a failed
 * write, launching an item, the dialogs' stored values, and reading shortcut files. For the
 * shortcut tests, ShellLink builds a minimal .lnk in memory.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using IWshRuntimeLibrary;
using Xunit;

// すべてのテストが同じ setting.ini を使うので、並列には実行しない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GadLaun.Tests
{
    /// <summary>
    /// Utility（設定ファイル・表示文字列・アイテム起動・ショートカット）のテスト
    /// </summary>
    public class UtilityTests : IDisposable
    {
        private static readonly string IniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setting.ini");

        /// <summary>
        /// A new folder name per test, since xUnit creates a new instance of the class for every
        /// test.
        /// </summary>
        private readonly string tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public UtilityTests()
        {
            // Cleans up first, so a file left by an earlier test or run does not leak into this
            // one.
            this.Dispose();
            Directory.CreateDirectory(this.tempDir);
        }

        public void Dispose()
        {
            // The directory case must come first because File.Delete on a directory path throws.
            // SetDataReturnsFalseWhereTheFileCannotBeWritten leaves such a directory. File.Delete
            // on a missing file does nothing.
            if (Directory.Exists(IniPath))
            {
                Directory.Delete(IniPath);
            }
            File.Delete(IniPath);
            if (Directory.Exists(this.tempDir))
            {
                Directory.Delete(this.tempDir, true);
            }
        }

        [Fact]
        public void BoxAndItemWrittenAsUpdateDataWritesThemAreReadBack()
        {
            // UpdateData（box、挿入）
            string box = Utility.getMaxSectionId("box");
            // Written in the order the insert writes them: the box first with an empty item list,
            // then the item, which gets its own number 1 and is then recorded in the box's "key".
            Utility.SetData(box, "key", "");
            Utility.SetData(box, "index", "1");
            Utility.SetData(box, "name", "仕事");
            Utility.SetData(box, "color", "Blue");
            Utility.SetData(box, "boxpoint", "0,0");
            Utility.SetData(box, "sizetocontent", "wh");
            Utility.SetData(box, "iniview", "1");
            Utility.SetData(box, "opacity", "0.8");
            // UpdateData（item、挿入：親の "key" に追加してから）
            string item = Utility.getMaxSectionId("item");
            Utility.SetData(box, "key", item);
            Utility.SetData(item, "index", "1");
            Utility.SetData(item, "name", "メモ帳");
            Utility.SetData(item, "path", @"C:\Windows\notepad.exe");
            Utility.SetData(item, "argument", "/a=b c");
            Utility.SetData(item, "icon", "gadlaun");
            Utility.SetData(item, "fore", "Black");

            Assert.Equal("box1", box);
            Assert.Equal("item1", item);
            Assert.Equal(new[] { "box1", "item1" }, Utility.GetSection());
            Assert.Equal("仕事", Utility.GetData(box, "name"));
            Assert.Equal("item1", Utility.GetData(box, "key"));
            Assert.Equal("wh", Utility.GetData(box, "sizetocontent"));
            Assert.Equal("0.8", Utility.GetData(box, "opacity"));
            Assert.Equal("メモ帳", Utility.GetData(item, "name"));
            Assert.Equal(@"C:\Windows\notepad.exe", Utility.GetData(item, "path"));
            // The argument itself contains "=", which survives because GetData takes everything
            // after the key's first "=".
            Assert.Equal("/a=b c", Utility.GetData(item, "argument"));
            // 書き直したキーは一行のまま
            Assert.Single(File.ReadAllLines(IniPath), line => line.StartsWith("key="));
        }

        [Fact]
        public void EmptyKeyRemovesOneSectionAndLeavesTheOthers()
        {
            Utility.SetData("box1", "name", "A");
            Utility.SetData("box1", "key", "item1");
            Utility.SetData("item1", "name", "B");
            Utility.SetData("box2", "name", "C");

            Assert.True(Utility.SetData("box1", "", ""));
            // Removing box1 stops at the "[item1]" header, so item1 and box2 keep their values and
            // their order.
            Assert.Equal(new[] { "item1", "box2" }, Utility.GetSection());
            Assert.Equal("", Utility.GetData("box1", "name"));
            Assert.Equal("B", Utility.GetData("item1", "name"));
            Assert.Equal("C", Utility.GetData("box2", "name"));

            // 最後のセクション
            Assert.True(Utility.SetData("box2", "", ""));
            // Here the removed range runs to the end of the file, the case where FindSection stops
            // at the line count.
            Assert.Equal(new[] { "item1" }, Utility.GetSection());
            Assert.Equal("B", Utility.GetData("item1", "name"));
        }

        [Fact]
        public void MaxSectionIdNumbersPastGapsPerKind()
        {
            Assert.Equal("box1", Utility.getMaxSectionId("box"));

            Utility.SetData("box1", "name", "A");
            Utility.SetData("box3", "name", "B");
            Utility.SetData("item7", "name", "C");

            // Gaps are not filled: box2 is free, yet the next box is box4.
            Assert.Equal("box4", Utility.getMaxSectionId("box"));
            Assert.Equal("item8", Utility.getMaxSectionId("item"));
        }

        [Fact]
        public void MissingFileSectionOrKeyReadsEmpty()
        {
            // No file exists yet, so both calls read nothing.
            Assert.Equal("", Utility.GetData("option", "color"));
            Assert.Empty(Utility.GetSection());

            Utility.SetData("option", "color", "Blue");

            Assert.Equal("", Utility.GetData("box1", "name"));
            Assert.Equal("", Utility.GetData("option", "fore"));
            // A key that is only a prefix of a stored key does not match.
            Assert.Equal("", Utility.GetData("option", "colo"));
        }

        [Fact]
        public void SetDataReturnsFalseWhereTheFileCannotBeWritten()
        {
            // A directory at the file's path makes the write fail.
            Directory.CreateDirectory(IniPath);

            Assert.False(Utility.SetData("box1", "index", "1"));
        }

        [Fact]
        public void StartExecStartsThePathWithItsArgument()
        {
            string output = Path.Combine(this.tempDir, "args.txt");
            string script = Path.Combine(this.tempDir, "run.sh");
            // The script writes its received arguments, joined by spaces, to the output file, so
            // the test can check how the argument string was split.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > \"" + output + "\"\n");
            // Makes the script executable so it can be started directly; this call is not
            // supported on Windows.
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            Utility.SetData("item1", "path", script);
            Utility.SetData("item1", "argument", "-a 日本語");
            Utility.SetData("item2", "path", "");

            Assert.True(Utility.StartExec("item1"));
            // The process runs on its own, so the test polls up to 100 times at 100 ms, about 10
            // seconds, until the output ends with the newline echo writes.
            for (int i = 0; i < 100 && !(File.Exists(output) && File.ReadAllText(output).EndsWith("\n")); ++i)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("-a 日本語\n", File.ReadAllText(output));
            // An empty path returns false before any start is tried.
            Assert.False(Utility.StartExec("item2"));
        }

        [Fact]
        public void EachValueTheDialogsStoreMapsBackToItsItemText()
        {
            // Goes four levels up from the test's base directory to reach the src folder with the
            // dialog XAML.
            string src = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src");
            int count = 0;
            foreach (string xaml in new[] { "OptionWindow.xaml", "UpdateWindow.xaml" })
            {
                foreach (Match m in Regex.Matches(File.ReadAllText(Path.Combine(src, xaml)), "<ListBoxItem Tag=\"([^\"]*)\" Content=\"([^\"]*)\""))
                {
                    string tag = m.Groups[1].Value;
                    string text = m.Groups[2].Value;
                    // Text ending in "%" is checked as an opacity choice and any other text as a
                    // sizing choice, each through the matching Utility method.
                    Assert.Equal(text, text.EndsWith("%") ? Utility.GetOpacityString(tag) : Utility.GetSizeToContentString(tag));
                    ++count;
                }
            }
            // The fixed count makes the test fail if the pattern stops matching some entries.
            Assert.Equal(18, count);
        }

        [Fact]
        public void LinkPathGivesTheShortcutsTargetAndArguments()
        {
            string lnk = Path.Combine(this.tempDir, "app.lnk");
            string other = Path.Combine(this.tempDir, "readme.txt");
            string broken = Path.Combine(this.tempDir, "broken.lnk");
            File.WriteAllBytes(lnk, ShellLink(@"C:\Tools\app.exe", @"C:\Tools", "-a 日本語"));
            File.WriteAllText(other, "text");
            File.WriteAllText(broken, "no shell link");

            // The target comes from the LinkInfo base path plus its empty suffix.
            Assert.Equal(@"C:\Tools\app.exe", Utility.GetLinkPath(new FileInfo(lnk)));
            // UpdateWindow.btnDialog_Click と同じ読み方
            IWshShortcut_Class shortcut = (IWshShortcut_Class)new IWshShell_Class().CreateShortcut(lnk);
            Assert.Equal("-a 日本語", shortcut.Arguments);
            // A file with any other extension is returned as is.
            Assert.Equal(other, Utility.GetLinkPath(new FileInfo(other)));
            // broken.lnk has the extension but fails the header check, so its target stays empty
            // and GetLinkPath returns the file itself.
            Assert.Equal(broken, Utility.GetLinkPath(new FileInfo(broken)));
        }

        /// <summary>
        /// Shell Link（IDList・LinkInfo・作業フォルダ・引数、Unicode）を作る
        /// </summary>
        private static byte[] ShellLink(string target, string workingDir, string args)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // The base path is ANSI with its terminating zero, as the reader expects for a
            // LinkInfo header smaller than 0x24.
            byte[] basePath = Encoding.Default.GetBytes(target + "\0");
            // Header: its size, 16 zero bytes, then the flags at offset 20, where the reader looks
            // for them.
            w.Write(0x4C);
            w.Write(new byte[16]);
            // Sets the bits for IDList, LinkInfo, arguments and Unicode. It also sets the bit the
            // reader's StringData loop reaches just before arguments, so one string, the working
            // folder, is stepped over first.
            w.Write(0x01 | 0x02 | 0x10 | 0x20 | 0x80);
            // Pads the header to 0x4C bytes, since 24 have been written so far.
            w.Write(new byte[0x4C - 24]);
            // An IDList of 4 bytes after its 2-byte length, which the reader skips.
            w.Write((ushort)4);
            w.Write(new byte[4]);
            // LinkInfo：ヘッダ 0x1C、ローカルのベースパスと空のパス末尾
            w.Write(0x1C + basePath.Length + 1);
            w.Write(0x1C);
            w.Write(0x01);
            w.Write(0);
            w.Write(0x1C);
            w.Write(0);
            // The suffix offset points at the lone zero after the base path, giving an empty
            // suffix.
            w.Write(0x1C + basePath.Length);
            w.Write(basePath);
            w.Write((byte)0);
            foreach (string s in new[] { workingDir, args })
            {
                // StringData lengths count characters, and the reader doubles them for Unicode.
                w.Write((ushort)s.Length);
                w.Write(Encoding.Unicode.GetBytes(s));
            }
            return ms.ToArray();
        }
    }
}
