using System;
using System.IO;
using AAMCSLibrary;
using Microsoft.Win32;

namespace AAMUpdateService
{
    /// <summary>
    /// Applies a downloaded update to the install folder, for the update server's "start_update".
    /// </summary>
    public static class UpdateClient
    {
        /// <summary>
        /// Extracts the setup file named by UpdateSetupFile, found in the install folder, into the
        /// folder "update", copies its files over the install folder and removes "update". Runs in
        /// the install folder, which the update server has made the working folder.
        /// </summary>
        public static bool UpdateAAM()
        {
            try
            {
                ModifyRegistry reg = new ModifyRegistry();
                string sSetupFile = reg.Read("UpdateSetupFile", "");

                if (sSetupFile == "" || File.Exists(sSetupFile) == false)
                {
                    Func.WriteLog(Func.LV_ERR, "{0} UpdateAAM setup file [{1}] does not exist", Func.LogPos("AAMUpdateService"), sSetupFile);
                    return false;
                }

                string destDir = "update";
                if (AAMUpdateService.ExtractSetup(Func.AAM_INST_DIR_N, sSetupFile) == false || Directory.GetFiles(destDir).Length == 0)
                {
                    Func.WriteLog(Func.LV_ERR, "{0} UpdateAAM extract [{1}] failed", Func.LogPos("AAMUpdateService"), sSetupFile);
                    return false;
                }

                foreach (string sFile in Directory.GetFiles(destDir))
                {
                    File.Copy(sFile, Path.GetFileName(sFile), true);
                }
                Func.DeleteDirectory(destDir);

                Func.WriteLog(Func.LV_ERR, "{0} UpdateAAM [{1}] applied", Func.LogPos("AAMUpdateService"), sSetupFile);
                return true;
            }
            catch (Exception ex)
            {
                Func.WriteLog(Func.LV_ERR, "{0} UpdateAAM Exception => {1}", Func.LogPos("AAMUpdateService"), ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The installed version already equals the setup's: the error code goes back to 0 and
        /// UpdateCheck deletes the setup file next time.
        /// </summary>
        public static void FinishUpdate(string setupFile, string version)
        {
            ModifyRegistry reg = new ModifyRegistry();
            reg.Write("LogonErrorCode", 0, RegistryValueKind.DWord);
            reg.Write("DeleteUpdateFile", setupFile, RegistryValueKind.String);

            Func.WriteLog(Func.LV_ERR, "{0} FinishUpdate version {1} already installed, {2} to delete", Func.LogPos("AAMUpdateService"), version, setupFile);
        }
    }
}
