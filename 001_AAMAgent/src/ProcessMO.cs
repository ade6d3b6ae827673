using System.Windows.Controls;
using AAMAgent.UC;

namespace AAMAgent
{
    /// <summary>
    /// Picks and builds the UserControl for a process ID and exposes it through p_ucMain for
    /// binding.
    /// </summary>
    class ProcessMO : PropertyChangedBase
    {
        public int p_iProcessID
        {
            get { return GetValue(() => p_iProcessID); }
            set { SetValue(() => p_iProcessID, value); }
        }

        public UserControl p_ucMain
        {
            get { return GetValue(() => p_ucMain); }
            set { SetValue(() => p_ucMain, value); }
        }

        private Common.MessageBoxDelegate m_MessageBoxDelegate;
        private Common.ProcessDelegate m_ProcessDelegate;

        /// <summary>
        /// The delegate has to be stored before ChangeUserControl, because the view models receive
        /// it there.
        /// </summary>
        public void Start(int iProcessID, Common.ProcessDelegate dele)
        {
            p_iProcessID = iProcessID;
            m_ProcessDelegate = dele;

            
            // UserControl 변경
            ChangeUserControl();

        }

        
        void ChangeUserControl()
        {
            // Any ID without a case here, APPROVE_AUTH included, leaves p_ucMain unchanged.
            switch (p_iProcessID)
            {
                case ProcessID.FINGERPRINT:
                    FingerprintVM fingerprintVM = new FingerprintVM();
                    fingerprintVM.Init(m_ProcessDelegate);
                    p_ucMain = new FingerprintUC(fingerprintVM);
                    break;
                case ProcessID.MESSAGE_BOX:
                    // Reads the parameters that Common.ShowMessageBox stored. The casts throw if
                    // that method was not called first.
                    string sMsg = Common.g_dicMessagBoxParam[STR.MSG] as string;
                    bool bOK = (bool)Common.g_dicMessagBoxParam[STR.OK];
                    bool bCancel = (bool)Common.g_dicMessagBoxParam[STR.CANCEL];
                    MessageBoxVM messageBoxVM = new MessageBoxVM();
                    messageBoxVM.Init(sMsg, bOK, bCancel, m_ProcessDelegate);
                    p_ucMain = new MessageBoxUC(messageBoxVM);
                    break;
            }
        }
    }
}
