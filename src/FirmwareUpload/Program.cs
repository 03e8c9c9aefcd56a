using System;
using System.Windows.Forms;

namespace FirmwareUpload
{
    static class Program
    {
        // language resouce, loaded once
        private static System.Resources.ResourceManager mLangRM;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        /// <summary>
        /// Texts of the controls, from the embedded Lang.resx
        /// </summary>
        public static System.Resources.ResourceManager LangRM()
        {
            if (mLangRM == null)
                mLangRM = new System.Resources.ResourceManager("FirmwareUpload.Lang", typeof(Program).Assembly);
            return mLangRM;
        }
    }
}
