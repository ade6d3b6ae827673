namespace AAMAgent.UC
{
    /// <summary>
    /// A message with OK and Cancel buttons; the button pressed is handed on as "OK" or "Cancel".
    /// </summary>
    public class MessageBoxVM : PropertyChangedBase
    {
        private Common.ProcessDelegate m_ProcessDelegate;

        public string p_sMsg
        {
            get { return GetValue(() => p_sMsg); }
            set { SetValue(() => p_sMsg, value); }
        }

        public bool p_bOK
        {
            get { return GetValue(() => p_bOK); }
            set { SetValue(() => p_bOK, value); }
        }

        public bool p_bCancel
        {
            get { return GetValue(() => p_bCancel); }
            set { SetValue(() => p_bCancel, value); }
        }

        public StringModel p_sm
        {
            get { return Common.g_sm; }
        }

        public DelegateCommand p_cmdOK { get; }
        public DelegateCommand p_cmdCancel { get; }

        public MessageBoxVM()
        {
            p_cmdOK = new DelegateCommand(o => m_ProcessDelegate?.Invoke(STR.OK));
            p_cmdCancel = new DelegateCommand(o => m_ProcessDelegate?.Invoke(STR.CANCEL));
        }

        public void Init(string sMsg, bool bOK, bool bCancel, Common.ProcessDelegate dele)
        {
            p_sMsg = sMsg;
            p_bOK = bOK;
            p_bCancel = bCancel;
            m_ProcessDelegate = dele;
        }
    }
}
