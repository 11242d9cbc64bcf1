/*
 * Starts the program by running a Windows Forms message loop until the Form1 window it opens
 * closes.
 */
using System;
using System.Windows.Forms;

namespace PitaLog
{
    static class Program
    {
        //----------------------------------------
        // アプリケーションのメイン エントリ ポイント
        //----------------------------------------
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
