/*
 * Drives Form1 through xUnit by reaching its private controls with reflection, filling the five
 * text boxes, clicking buttons and then reading the result box. The constructor gives each test a
 * fresh, shown form, and Dispose closes it and deletes the shared temp log, so the tests rely on
 * running one at a time. Check writes the log in UTF-16 before the click. The expected strings pin
 * the result format: each answer in brackets with a count and names, the largest group first,
 * joined by CRLF.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

// libgdiplus は WinForms のテストを並列に走らせると落ちる
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PitaLog
{
    public class Form1Tests : IDisposable
    {
        private readonly Form1 form = new Form1();
        /// <summary>
        /// A single fixed temp path used by every test, which relies on tests never overlapping.
        /// </summary>
        private readonly string logPath = Path.Combine(Path.GetTempPath(), "pitalog-test.log");

        public Form1Tests()
        {
            form.Show();
        }

        public void Dispose()
        {
            form.Close();
            File.Delete(logPath);
        }

        // Form1 の private なコントロールを名前で取り出す
        private T Field<T>(string name)
        {
            // Throws NullReferenceException if no private instance field has that name, and
            // InvalidCastException if its type is not T.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // 五つの入力を埋める
        private void Fill(string path)
        {
            Field<TextBox>("tbFileName").Text = path;
            Field<TextBox>("tbStartWord").Text = "お題です";
            Field<TextBox>("tbMC").Text = "司会";
            Field<TextBox>("tbEndWord").Text = "締め切り";
            Field<TextBox>("tbEMC").Text = "司会";
        }

        // ログを UTF-16 で書き、入力を埋めてチェックを押し、結果を返す
        private string Check(params string[] lines)
        {
            // Encoding.Unicode writes little-endian UTF-16 with a byte-order mark ahead of the
            // lines.
            File.WriteAllLines(logPath, lines, Encoding.Unicode);
            Fill(logPath);
            Field<Button>("btCheck").PerformClick();
            return Field<TextBox>("tbResult").Text;
        }

        [Fact]
        public void MainOpensTheWindow()
        {
            // Main のメッセージループが暇になったら、Main が開いた窓を閉じる
            string title = null;
            EventHandler idle = (s, e) =>
            {
                // Any open form other than the test's own must be the window that Main created.
                Form shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (shown != null)
                {
                    title = shown.Text;
                    shown.Close();
                }
            };
            Application.Idle += idle;
            try
            {
                // Main is static and takes no parameters, so both arguments are null; the call
                // blocks in Application.Run until the idle handler closes the window.
                typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            }
            finally
            {
                Application.Idle -= idle;
            }
            Assert.Equal("ピタットチェック", title);
        }

        [Fact]
        public void CheckListsAnswersMostFirst()
        {
            string result = Check(
                "[20:00] [司会] [お題です]",
                "[20:01] [Aさん] [みかん]",
                "[20:01] [Bさん] [りんご]",
                "[20:02] [Cさん] [りんご]",
                "[20:03] [司会] [締め切り]",
                "[20:04] [Dさん] [みかん]");

            // Dさん answers after the closing line and is not counted, and りんご with two people comes
            // before みかん with one.
            Assert.Equal("【りんご】\r\n2人\r\nBさん, Cさん\r\n\r\n【みかん】\r\n1人\r\nAさん\r\n\r\n", result);
        }

        [Fact]
        public void CheckWithAnEmptyInputAsksForIt()
        {
            string[] inputs = { "tbFileName", "tbStartWord", "tbMC", "tbEndWord", "tbEMC" };
            foreach (string input in inputs)
            {
                // 無いファイルを指すので、読めば例外になる
                Fill(Path.Combine(logPath, "none.log"));
                // Blanking one box per pass shows that each of the five is checked before the
                // missing file is read.
                Field<TextBox>(input).Text = "";

                Field<Button>("btCheck").PerformClick();

                Assert.Equal("パラメータが足りないよ", Field<TextBox>("tbResult").Text);
            }
        }

        [Fact]
        public void CheckRoundRules()
        {
            // 最後の開始ワードから数え、一人一回目の発言だけ、終了発言者の締め切りまで
            string result = Check(
                "[19:00] [司会] [お題です]",
                "[19:01] [Aさん] [前の回]",
                "[20:00] [Aさん] [お題です]",
                "[20:00] [司会] [お題です]",
                "[20:01] [Aさん] [みかん]",
                "[20:02] [Aさん] [りんご]",
                "[20:02] [Bさん] [締め切り]",
                "[20:03] [Cさん] りんご",
                "[20:03] [Cさん] [みかん]",
                "[20:04] [司会] [なし]",
                "[20:05] [司会] [締め切り]",
                "[20:06] [Dさん] [みかん]");

            // Aさん counts only for みかん, her first line after the last start; Bさん is not the closing
            // speaker, so 締め切り counts as an answer; Cさん's unbracketed line is skipped.
            Assert.Equal("【みかん】\r\n2人\r\nAさん, Cさん\r\n\r\n【締め切り】\r\n1人\r\nBさん\r\n\r\n"
                + "【なし】\r\n1人\r\n司会\r\n\r\n", result);

            // 開始ワードが無ければ結果は空のまま
            Assert.Equal("", Check("[20:00] [Aさん] [お題です]", "[20:01] [Bさん] [みかん]"));
        }

        [Fact]
        public void SelectPutsThePathInThePathBox()
        {
            File.WriteAllText(logPath, "");
            // The WinForms timer ticks on the UI thread while the modal open dialog pumps
            // messages.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "開くファイルを選択してください");
                if (dialog == null)
                {
                    return;
                }
                timer.Stop();
                // Types the path into the editable file-name combo box and confirms it with the
                // dialog's accept button.
                dialog.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = logPath;
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();

            // This blocks while the dialog is open and returns after the timer accepts the path.
            Field<Button>("btSelect").PerformClick();

            Assert.Equal(logPath, Field<TextBox>("tbFileName").Text);
        }
    }
}
