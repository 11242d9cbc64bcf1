/*
 * A Windows Forms tool that tallies answers in a chat log. The user picks a .log or .gab file,
 * enters a start speaker and phrase and an end speaker and phrase, then presses the check button.
 * btCheck_Click reads the file as UTF-16 and uses logLine to split each line into a bracketed
 * time, speaker and text. It finds the last start line, then counts each speaker's first answer up
 * to the end line. PitaCount groups speakers by identical answer text, and the groups are shown in
 * tbResult, sorted by count.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace PitaLog
{
    /// <summary>
    /// The controls are created only in InitializeComponent, which the constructor calls, and all
    /// the logic sits in the two buttons' Click handlers.
    /// </summary>
    public class Form1 : Form
    {
        private IContainer components;
        private TextBox tbFileName;
        private Button btSelect;
        private Button btCheck;
        private TextBox tbResult;
        private Label label1;
        private TextBox tbStartWord;
        private Label label2;
        private TextBox tbEndWord;
        private Label label3;
        private TextBox tbMC;
        private Label label4;
        private TextBox tbEMC;

        //----------------------------------------
        // フォームが閉じられるとき、
        // 使用中のリソースをクリーンアップする
        //----------------------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //----------------------------------------
        // デザイナで生成したコード
        //----------------------------------------
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.tbFileName = new System.Windows.Forms.TextBox();
            this.btSelect = new System.Windows.Forms.Button();
            this.btCheck = new System.Windows.Forms.Button();
            this.tbResult = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbStartWord = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbEndWord = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbMC = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbEMC = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // tbFileName
            // 
            this.tbFileName.Enabled = false;
            this.tbFileName.Location = new System.Drawing.Point(6, 10);
            this.tbFileName.Name = "tbFileName";
            this.tbFileName.Size = new System.Drawing.Size(525, 19);
            this.tbFileName.TabIndex = 0;
            // 
            // btSelect
            // 
            this.btSelect.Location = new System.Drawing.Point(537, 10);
            this.btSelect.Name = "btSelect";
            this.btSelect.Size = new System.Drawing.Size(90, 19);
            this.btSelect.TabIndex = 1;
            this.btSelect.Text = "参照";
            this.btSelect.UseVisualStyleBackColor = true;
            this.btSelect.Click += new System.EventHandler(this.btSelect_Click);
            // 
            // btCheck
            // 
            this.btCheck.Location = new System.Drawing.Point(634, 10);
            this.btCheck.Name = "btCheck";
            this.btCheck.Size = new System.Drawing.Size(77, 19);
            this.btCheck.TabIndex = 2;
            this.btCheck.Text = "チェック";
            this.btCheck.UseVisualStyleBackColor = true;
            this.btCheck.Click += new System.EventHandler(this.btCheck_Click);
            // 
            // tbResult
            // 
            this.tbResult.Location = new System.Drawing.Point(9, 64);
            this.tbResult.Multiline = true;
            this.tbResult.Name = "tbResult";
            this.tbResult.Size = new System.Drawing.Size(701, 316);
            this.tbResult.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 42);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 12);
            this.label1.TabIndex = 4;
            this.label1.Text = "開始ワード";
            // 
            // tbStartWord
            // 
            this.tbStartWord.Location = new System.Drawing.Point(75, 35);
            this.tbStartWord.Name = "tbStartWord";
            this.tbStartWord.Size = new System.Drawing.Size(113, 19);
            this.tbStartWord.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(387, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(57, 12);
            this.label2.TabIndex = 6;
            this.label2.Text = "終了ワード";
            // 
            // tbEndWord
            // 
            this.tbEndWord.Location = new System.Drawing.Point(447, 35);
            this.tbEndWord.Name = "tbEndWord";
            this.tbEndWord.Size = new System.Drawing.Size(113, 19);
            this.tbEndWord.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(194, 42);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 12);
            this.label3.TabIndex = 8;
            this.label3.Text = "発言者";
            // 
            // tbMC
            // 
            this.tbMC.Location = new System.Drawing.Point(241, 35);
            this.tbMC.Name = "tbMC";
            this.tbMC.Size = new System.Drawing.Size(97, 19);
            this.tbMC.TabIndex = 3;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(566, 42);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(41, 12);
            this.label4.TabIndex = 9;
            this.label4.Text = "発言者";
            // 
            // tbEMC
            // 
            this.tbEMC.Location = new System.Drawing.Point(613, 35);
            this.tbEMC.Name = "tbEMC";
            this.tbEMC.Size = new System.Drawing.Size(97, 19);
            this.tbEMC.TabIndex = 10;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(716, 385);
            this.Controls.Add(this.tbEMC);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.tbMC);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tbEndWord);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbStartWord);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbResult);
            this.Controls.Add(this.btCheck);
            this.Controls.Add(this.btSelect);
            this.Controls.Add(this.tbFileName);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "ピタットチェック";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        //----------------------------------------
        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only fills tbFileName, which is disabled so it cannot be typed into; btCheck_Click opens
        /// the file later, and a cancelled dialog keeps the previous path.
        /// </summary>
        private void btSelect_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            //はじめに表示されるフォルダを指定する
            //指定しない（空の文字列）の時は、現在のディレクトリが表示される
            ofd.InitialDirectory = @"C:\";
            //[ファイルの種類]に表示される選択肢を指定する
            //指定しないとすべてのファイルが表示される
            ofd.Filter = "LOGファイル(*.log)|*.log|がばくファイル(*.gab)|*.gab";
            //ダイアログのタイトルを指定する
            ofd.Title = "開くファイルを選択してください";
            //ダイアログボックスを閉じる前に現在のディレクトリを復元するようにする
            ofd.RestoreDirectory = true;

            //ダイアログを表示する
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                //OKボタンがクリックされたとき、選択されたファイル名を表示する
                tbFileName.Text = ofd.FileName;
            }
        }

        private void btCheck_Click(object sender, EventArgs e)
        {
            // Every missing-field check runs and sets this one flag, so a single message covers
            // any combination of empty boxes before the file is touched.
            bool l_error = false;

            //ファイルが無いとだめ
            if (tbFileName.Text == "")
            {
                l_error = true;
            }

            //発言者が無いとだめ
            if (tbMC.Text == "")
            {
                l_error = true;
            }

            //開始ワードがないとだめ
            if (tbStartWord.Text == "")
            {
                l_error = true;
            }

            //終了ワードがないとだめ
            if (tbEndWord.Text == "")
            {
                l_error = true;
            }

            //終了発言者が無いとだめ
            if (tbEMC.Text == "")
            {
                l_error = true;
            }

            //パラメータが足りなきゃエラー表示して終わり
            if (l_error)
            {
                tbResult.Text = "パラメータが足りないよ";
                return;
            }

            //結果表示はクリア
            tbResult.Text = "";

            //ファイル内容を読み込む
            // LOGは常にunicode?
            string[] logLines = File.ReadAllLines(tbFileName.Text, Encoding.Unicode);

            // One instance is reused for every line; its fields are read only after readLogLine
            // returns true, since a failed parse can leave them partly overwritten.
            logLine fileLine = new logLine();

            //開始ワードを探して始める
            int startNumber = logLines.Length;
            int i;
            // Scans from the end so the most recent start line wins; with start lines at indices 3
            // and 10, counting begins at 11. Lines that do not parse are skipped.
            for (i = logLines.Length - 1; i >= 0; i--)
            {
                if (fileLine.readLogLine(logLines[i]))
                {
                    //発言者
                    //開始ワード
                    if (fileLine.name == tbMC.Text
                     && fileLine.log == tbStartWord.Text)
                    {
                        startNumber = i;
                        break;
                    }
                }
            }

            // ここに到達していればシナリオ指定文字列がなかったので、何もせず終了
            if (i < 0)
            {
                // i is -1 only when the loop ran out without a match, an empty file included;
                // tbResult was already cleared, so the box stays empty.
                return;
            }

            // 見つかったのでピタットチェックの開始
            //  ・文字ごとに発言者の数を数える
            //  ・発言者が同じ場合は最新の発言を有効にする

            List<PitaCount> result = new List<PitaCount>();
            // Speakers already counted; each speaker contributes only their first parsed line
            // after the start line, and later lines from them are ignored.
            List<string> checkList = new List<string>();

            // Counting stops at the matching end line or, if none matches, at the end of the file.
            for (i = startNumber + 1; i < logLines.Length; i++)
            {
                if (fileLine.readLogLine(logLines[i]))
                {
                    //終わり？
                    if (fileLine.name == tbEMC.Text)
                    {
                        // Both speaker and exact text must match; the end phrase from another
                        // speaker, or another phrase from the end speaker, is counted like any
                        // answer.
                        if (fileLine.log == tbEndWord.Text)
                        {
                            // 終了文字列にマッチ
                            break;
                        }
                    }

                    //リスト確認
                    int nameCheck;
                    // Linear search; nameCheck ends equal to checkList.Count only when the speaker
                    // is new.
                    for (nameCheck = 0; nameCheck < checkList.Count; nameCheck++)
                    {
                        if (fileLine.name == checkList[nameCheck])
                        {
                            break;
                        }
                    }
                    //リストにいなかったら回す
                    if (nameCheck == checkList.Count)
                    {
                        //すでにいる？
                        int wordCheck;
                        for (wordCheck = 0; wordCheck < result.Count; wordCheck++)
                        {
                            // Answers are grouped only on exact, case-sensitive equality, so "Yes"
                            // and "yes" make separate groups.
                            if (fileLine.log == result[wordCheck].pWord)
                            {
                                result[wordCheck].pCount++;
                                result[wordCheck].memberAdd(fileLine.name);
                                checkList.Add(fileLine.name);
                                // The break leaves wordCheck below result.Count, which skips the
                                // new-group branch below.
                                break;
                            }
                        }
                        //いなかったら追加する
                        if (wordCheck == result.Count)
                        {
                            // A new group starts at count 1 with member set directly; later
                            // speakers are appended through memberAdd.
                            PitaCount words = new PitaCount();
                            words.pWord = fileLine.log;
                            words.member = fileLine.name;
                            words.pCount++;
                            result.Add(words);
                            checkList.Add(fileLine.name);
                        }
                    }
                }
            }

            // LINQ書きたかった
            // OrderByDescending is stable, so answers with equal counts stay in first-seen order.
            // Example: A "x", B "y", C "x" shows 【x】 2人 A, C, then 【y】 1人 B.
            PitaCount[] resultLoop = result.OrderByDescending(item => item.pCount).ToArray();

            //最後に結果を表示
            for (i = 0; i < resultLoop.Length; i++)
            {
                // Each group prints as the word in 【】, the count followed by 人, the
                // comma-separated speakers, then a blank line.
                tbResult.Text += "【" + resultLoop[i].pWord + "】\r\n";
                tbResult.Text += resultLoop[i].pCount + "人\r\n";
                tbResult.Text += resultLoop[i].member + "\r\n";
                tbResult.Text += "\r\n";
            }
        }
    }

    //----------------------------------------
    // 文字、カウント、発言者を管理するクラス
    class PitaCount
    {
        public string pWord { get; set; }
        public string member { get; set; }
        /// <summary>
        /// Incremented together with each added name, so it equals the number of speakers in
        /// member.
        /// </summary>
        public int pCount { get; set; }

        public PitaCount()
        {
            pWord = "";
            member = "";
            pCount = 0;
        }

        /// <summary>
        /// An empty member takes the name without a separator; otherwise names are joined with ",
        /// ", so "A" plus "B" gives "A, B".
        /// </summary>
        public void memberAdd(string newName)
        {
            if (member == "")
            {
                member = newName;
                return;
            }

            member += ", ";
            member += newName;
        }
    }

    //----------------------------------------
    // ロゴ行を構造的に扱うクラス
    class logLine
    {
        public string time { get; set; }
        public string name { get; set; }
        public string log { get; set; }

        public logLine()
        {
            time = "";
            name = "";
            log = "";
        }

        /// <summary>
        /// Reads three bracketed fields in order: "[12:00][Alice][yes]" gives time "12:00", name
        /// "Alice", log "yes". Text outside brackets is ignored, and any missing bracket returns
        /// false.
        /// </summary>
        public bool readLogLine(string logLine)
        {
            //探すのは他にやらせる
            //時刻取得
            int startIndex = logLine.IndexOf("[");
            if (startIndex == -1)
            {
                return false;
            }

            // Searching from startIndex keeps each closing bracket after its opening one; a field
            // ends at its first "]", so a "]" inside the text cuts it short.
            int endIndex = logLine.IndexOf("]", startIndex);
            if (endIndex == -1)
            {
                return false;
            }

            time = logLine.Substring(startIndex + 1, endIndex - startIndex - 1);

            //発言者取得
            startIndex = logLine.IndexOf("[", endIndex);
            if (startIndex == -1)
            {
                return false;
            }

            endIndex = logLine.IndexOf("]", startIndex);
            if (endIndex == -1)
            {
                return false;
            }

            name = logLine.Substring(startIndex + 1, endIndex - startIndex - 1);

            //文字列取得
            startIndex = logLine.IndexOf("[", endIndex);
            if (startIndex == -1)
            {
                return false;
            }

            endIndex = logLine.IndexOf("]", startIndex);
            if (endIndex == -1)
            {
                return false;
            }

            log = logLine.Substring(startIndex + 1, endIndex - startIndex - 1);

            return true;
        }
    }
}
