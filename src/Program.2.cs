/*
 * Runs the app in a loop that asks for a login when no session exists, shows the main window, and
 * starts over when that window closes after a logout request.
 */
using System;
using System.Windows.Forms;

namespace LichCoiThiApp
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            MainForm mainForm;
            do
            {
                if (!AuthStore.IsLoggedIn())
                {
                    using (var loginForm = new LoginForm())
                    {
                        if (loginForm.ShowDialog() != DialogResult.OK)
                            break; // Hủy đăng nhập → thoát
                    }
                }

                mainForm = new MainForm();
                // Blocks until the main window closes, after which its LogoutRequested flag
                // decides whether the loop repeats.
                Application.Run(mainForm);
            }
            while (mainForm.LogoutRequested);
        }
    }
}
