using System.Threading.Tasks;
using AAMCSLibrary;
using Fingerprint;

namespace AAMAgent.UC
{
    /// <summary>
    /// Registers the user's fingerprint, or removes it when Common.g_bFingerprintRegisterd is set.
    /// The user is the registry's UserID. OK and Cancel are handed on as "OK" and "Cancel".
    /// </summary>
    public class FingerprintVM : PropertyChangedBase
    {
        private Common.ProcessDelegate m_ProcessDelegate;
        private UserInfoModel m_UserInfo = new UserInfoModel();

        public StringModel p_sm
        {
            get { return Common.g_sm; }
        }

        /// <summary>
        /// RegisterFingerprint or RemoveFingerprint, by mode.
        /// </summary>
        public string p_sTitle
        {
            get { return GetValue(() => p_sTitle); }
            set { SetValue(() => p_sTitle, value); }
        }

        public string p_sMsg
        {
            get { return GetValue(() => p_sMsg); }
            set { SetValue(() => p_sMsg, value); }
        }

        /// <summary>
        /// True while the register or remove button can start the step.
        /// </summary>
        public bool p_bCanStart
        {
            get { return GetValue(() => p_bCanStart); }
            set { SetValue(() => p_bCanStart, value); }
        }

        public DelegateCommand p_cmdStart { get; }
        public DelegateCommand p_cmdOK { get; }
        public DelegateCommand p_cmdCancel { get; }

        public FingerprintVM()
        {
            p_cmdStart = new DelegateCommand(o => Start(), o => p_bCanStart);
            p_cmdOK = new DelegateCommand(o => m_ProcessDelegate?.Invoke(STR.OK));
            p_cmdCancel = new DelegateCommand(o => Cancel());
        }

        public void Init(Common.ProcessDelegate dele)
        {
            m_ProcessDelegate = dele;
            p_sTitle = Common.g_bFingerprintRegisterd ? p_sm.p_sRemoveFingerprint : p_sm.p_sRegisterFingerprint;

            p_sMsg = p_sm.p_sSearchingForUserInfo;
            m_UserInfo.UserID = new ModifyRegistry().Read("UserID", "");
            if (m_UserInfo.UserID == "")
            {
                p_sMsg = p_sm.p_sFailedToAuth;
                return;
            }

            if (!FingerprintReader.IsReaderPresent())
            {
                p_sMsg = p_sm.p_sNoFingerprintDevice;
                return;
            }

            p_sMsg = Common.g_bFingerprintRegisterd ? p_sm.p_sRemoveFingerprint : p_sm.p_sPutFingerToDevice;
            p_bCanStart = true;
        }

        private void Start()
        {
            p_bCanStart = false;
            string sUserID = m_UserInfo.UserID;
            if (Common.g_bFingerprintRegisterd)
            {
                p_sMsg = FingerprintReader.Delete(sUserID) ? p_sm.p_sSuccessRemoveFingerprintServer : p_sm.p_sNoRegisterdFingerprintDevice;
                Func.WriteLog(Common.LOG_INFO, "{0} remove fingerprint {1} => {2}", Func.LogPos("aamagent", "FingerprintVM"), sUserID, p_sMsg);
                return;
            }

            // 지문 등록은 장치 응답을 기다리므로 UI 스레드 밖에서 실행
            p_sMsg = p_sm.p_sRegisteringFingerprint;
            Task.Run(() =>
            {
                bool bOK = FingerprintReader.Enroll(sUserID);
                p_sMsg = bOK ? p_sm.p_sSuccessRegisterFingerprintServer : p_sm.p_sFailRegisterFingerprintServer;
                Func.WriteLog(Common.LOG_INFO, "{0} register fingerprint {1} => {2}", Func.LogPos("aamagent", "FingerprintVM"), sUserID, bOK);
            });
        }

        private void Cancel()
        {
            if (!Common.g_bFingerprintRegisterd)
                p_sMsg = p_sm.p_sRegisterFingerprintCanceled;
            m_ProcessDelegate?.Invoke(STR.CANCEL);
        }
    }
}
