using System;
using System.Windows.Forms;
using DranoLor.Common;
using WinUpGrd.General;

namespace WinUpGrd
{
    static class Program
    {
        /// <summary>
        /// One instance at a time: a second start while the first holds the mutex ends at once.
        /// </summary>
        [STAThread]
        static void Main()
        {
            using (CMultipleInstancePreventer multiInstPre = new CMultipleInstancePreventer(AppInitialParams.MY_MUTEX_NAME, false))
            {
                if (multiInstPre.GetMutex() == false)
                {
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new FormMain());

                multiInstPre.ReleaseMutex();
            }
        }
    }
}
