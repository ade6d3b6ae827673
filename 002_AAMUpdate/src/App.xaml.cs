using System.Windows;
using AAMCSLibrary;

namespace AAMUpdate
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Func.InitLog("AAMUpdate");

            // 第1引数で画面モードを決める: update / install / execute_uninst
            string sArg = e.Args.Length > 0 ? e.Args[0].Trim() : "";
            if (sArg == "update")
            {
                Common.g_cmd = Def.P_MAIN_UPDATE;
            }
            else if (sArg == "install")
            {
                Common.g_cmd = Def.P_MAIN_INSTALL;
            }
            else if (sArg == "execute_uninst")
            {
                Common.g_cmd = Def.P_SHOW_EXECUTE_UNINSTALL;
            }
            else
            {
                Func.WriteLog(Func.LV_ERR, "{0} unknown mode [{1}]", Func.LogPos("AAMUpdate"), sArg);
                Shutdown(1);
            }
        }
    }
}
