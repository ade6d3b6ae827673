using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AAMUpdate.Tests
{
    // MainWindowVM loads under Mono without WPF; Init(MainWindow) does not, so the tests set the mode as Init does.
    public class MainWindowVMTests
    {
        static MainWindowVM UpdateMode()
        {
            MainWindowVM vm = new MainWindowVM();
            vm.SetMode(Def.P_MAIN_UPDATE);
            Assert.True(vm.p_bShowExecute);
            return vm;
        }

        // Plays AAMUpdateService's side of the handshake on 127.0.0.1:54545.
        static async Task<string> Serve(string sResult)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 54545);
            listener.Start();
            try
            {
                using (TcpClient client = await listener.AcceptTcpClientAsync())
                {
                    NetworkStream stream = client.GetStream();
                    byte[] frame = new byte[32];
                    int n = 0;
                    while (n < 32)
                        n += stream.Read(frame, n, 32 - n);
                    foreach (string s in new[] { "start_ok", sResult })
                    {
                        byte[] reply = new byte[32];
                        Encoding.ASCII.GetBytes(s).CopyTo(reply, 0);
                        stream.Write(reply, 0, reply.Length);
                    }
                    return Encoding.ASCII.GetString(frame).TrimEnd('\0');
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Theory]
        [InlineData("update_ok", Def.P_SUB_UPDATE_FINISHED, "完了しました")]
        [InlineData("update_nk", Def.P_SUB_UPDATE_ERR_COPY, "更新データが配置できませんでした")]
        public async Task UpdateHandshakeShowsTheServiceResult(string sResult, int iSub, string sText)
        {
            Task<string> server = Serve(sResult);
            MainWindowVM vm = UpdateMode();

            await vm.OnClick(null);

            Assert.Equal("start_update", await server);
            Assert.Equal(iSub, vm.p_iSubPos);
            Assert.Equal(sText, vm.p_sSubText);
            Assert.False(vm.p_bShowExecute);
        }

        [Fact]
        public async Task RefusedConnectionShowsNoSetup()
        {
            MainWindowVM vm = UpdateMode();
            await vm.OnClick(null);
            Assert.Equal(Def.P_SUB_UPDATE_ERR_NOSETUP, vm.p_iSubPos);
        }

        [Fact]
        public void PutInstallMsgShowsTheInstallerStep()
        {
            MainWindowVM vm = new MainWindowVM();
            vm.SetMode(Def.P_MAIN_INSTALL);
            Assert.False(vm.p_bShowExecute);

            vm.PutInstallMsg(Def.P_SUB_UPDATE_PROCESSING);
            Assert.Equal("ダウンロード中", vm.p_sSubText);
            vm.PutInstallMsg(777);
            Assert.Equal(777, vm.p_iSubPos);
            Assert.Equal("", vm.p_sSubText);
        }

        [Fact]
        public async Task UninstallModeRunsTheUninstallerWhenItExists()
        {
            string dir = Path.Combine(Path.GetTempPath(), "aamupd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            MainWindowVM vm = new MainWindowVM();
            vm.SetMode(Def.P_SHOW_EXECUTE_UNINSTALL);
            Assert.False(vm.p_bShowExecute);

            // Mono's file calls take the Windows path as one file name in the working folder, while
            // its Process.Start turns the backslashes into folders: the uninstaller stands at both.
            string ran = Path.Combine(dir, "ran");
            string nested = MainWindowVM.UNINSTALL_EXE.Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(nested));
            foreach (string path in new[] { MainWindowVM.UNINSTALL_EXE, nested })
            {
                File.WriteAllText(path, "#!/bin/sh\ntouch \"" + ran + "\"\n");
                Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            }
            vm.SetMode(Def.P_SHOW_EXECUTE_UNINSTALL);
            Assert.True(vm.p_bShowExecute);

            await vm.OnClick(null);
            Assert.True(File.Exists(ran));
            Assert.Equal(Def.P_SUB_UNINSTALL_FINISHED, vm.p_iSubPos);
        }
    }
}
