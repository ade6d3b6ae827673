using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AAMAgent
{
    /// <summary>
    /// Holds the interface texts as bindable properties. Both languages are loaded from one XML
    /// resource, and the Post* methods copy one language into the properties.
    /// </summary>
    public class StringModel : PropertyChangedBase
    {
        /// <summary>
        /// Both dictionaries share their keys; each XML element fills both.
        /// </summary>
        Dictionary<string, string> m_dicKr = new Dictionary<string, string>();
        Dictionary<string, string> m_dicEn = new Dictionary<string, string>();

        public string p_sExit
        {
            get { return GetValue(() => p_sExit); }
            set { SetValue(() => p_sExit, value); }
        }

        public string p_sNext
        {
            get { return GetValue(() => p_sNext); }
            set { SetValue(() => p_sNext, value); }
        }
        public string p_sCancel
        {
            get { return GetValue(() => p_sCancel); }
            set { SetValue(() => p_sCancel, value); }
        }

        public string p_sRegister
        {
            get { return GetValue(() => p_sRegister); }
            set { SetValue(() => p_sRegister, value); }
        }

        public string p_sRemove
        {
            get { return GetValue(() => p_sRemove); }
            set { SetValue(() => p_sRemove, value); }
        }

        public string p_sOK
        {
            get { return GetValue(() => p_sOK); }
            set { SetValue(() => p_sOK, value); }
        }

        public string p_sGoto
        {
            get { return GetValue(() => p_sGoto); }
            set { SetValue(() => p_sGoto, value); }
        }

        public string p_sTimeOfReceipt
        {
            get { return GetValue(() => p_sTimeOfReceipt); }
            set { SetValue(() => p_sTimeOfReceipt, value); }
        }

        public string p_sApproverTempPassTitle
        {
            get { return GetValue(() => p_sApproverTempPassTitle); }
            set { SetValue(() => p_sApproverTempPassTitle, value); }
        }

        public string p_sRequesterID
        {
            get { return GetValue(() => p_sRequesterID); }
            set { SetValue(() => p_sRequesterID, value); }
        }
        public string p_sRequesterIDBank
        {
            get { return GetValue(() => p_sRequesterIDBank); }
            set { SetValue(() => p_sRequesterIDBank, value); }
        }

        public string p_sRequesterName
        {
            get { return GetValue(() => p_sRequesterName); }
            set { SetValue(() => p_sRequesterName, value); }
        }

        public string p_sPCNickname
        {
            get { return GetValue(() => p_sPCNickname); }
            set { SetValue(() => p_sPCNickname, value); }
        }

        public string p_sPleaseClickApprovalURL
        {
            get { return GetValue(() => p_sPleaseClickApprovalURL); }
            set { SetValue(() => p_sPleaseClickApprovalURL, value); }
        }

        public string p_sApproverWebpage
        {
            get { return GetValue(() => p_sApproverWebpage); }
            set { SetValue(() => p_sApproverWebpage, value); }
        }

        public string p_sNoLastTempPasswordInfo
        {
            get { return GetValue(() => p_sNoLastTempPasswordInfo); }
            set { SetValue(() => p_sNoLastTempPasswordInfo, value); }
        }

        public string p_sFingerprintsManagement
        {
            get { return GetValue(() => p_sFingerprintsManagement); }
            set { SetValue(() => p_sFingerprintsManagement, value); }
        }

        public string p_sRequestAuthApproval
        {
            get { return GetValue(() => p_sRequestAuthApproval); }
            set { SetValue(() => p_sRequestAuthApproval, value); }
        }


        public string p_sSearchingForUserInfo
        {
            get { return GetValue(() => p_sSearchingForUserInfo); }
            set { SetValue(() => p_sSearchingForUserInfo, value); }
        }

        public string p_sRegisterFingerprint
        {
            get { return GetValue(() => p_sRegisterFingerprint); }
            set { SetValue(() => p_sRegisterFingerprint, value); }
        }

        public string p_sRemoveFingerprint
        {
            get { return GetValue(() => p_sRemoveFingerprint); }
            set { SetValue(() => p_sRemoveFingerprint, value); }
        }

        public string p_sNoFingerprintDevice
        {
            get { return GetValue(() => p_sNoFingerprintDevice); }
            set { SetValue(() => p_sNoFingerprintDevice, value); }
        }

        public string p_sNoRegisterdFingerprintDevice
        {
            get { return GetValue(() => p_sNoRegisterdFingerprintDevice); }
            set { SetValue(() => p_sNoRegisterdFingerprintDevice, value); }
        }


        public string p_sFailRegisterFingerprintServer
        {
            get { return GetValue(() => p_sFailRegisterFingerprintServer); }
            set { SetValue(() => p_sFailRegisterFingerprintServer, value); }
        }

        public string p_sSuccessRegisterFingerprintServer
        {
            get { return GetValue(() => p_sSuccessRegisterFingerprintServer); }
            set { SetValue(() => p_sSuccessRegisterFingerprintServer, value); }
        }

        public string p_sPutFingerToDevice
        {
            get { return GetValue(() => p_sPutFingerToDevice); }
            set { SetValue(() => p_sPutFingerToDevice, value); }
        }

        public string p_sRegisteringFingerprint
        {
            get { return GetValue(() => p_sRegisteringFingerprint); }
            set { SetValue(() => p_sRegisteringFingerprint, value); }
        }

        public string p_sSuccessRemoveFingerprintServer
        {
            get { return GetValue(() => p_sSuccessRemoveFingerprintServer); }
            set { SetValue(() => p_sSuccessRemoveFingerprintServer, value); }
        }

        public string p_sRegisterFingerprintCanceled
        {
            get { return GetValue(() => p_sRegisterFingerprintCanceled); }
            set { SetValue(() => p_sRegisterFingerprintCanceled, value); }
        }

        public string p_sFailedToAuth
        {
            get { return GetValue(() => p_sFailedToAuth); }
            set { SetValue(() => p_sFailedToAuth, value); }
        }




        /// <summary>
        /// Any missing key throws and lands in the catch, so every property after that key keeps
        /// its earlier value.
        /// </summary>
        void PostResetTexts(Dictionary<string, string> dic)
        {
            try
            {
                p_sExit = dic["Exit"];
                p_sNext = dic["Next"];
                p_sCancel = dic["Cancel"];
                p_sRegister = dic["Register"];
                p_sRemove = dic["Remove"];
                p_sOK = dic["OK"];
                p_sGoto = dic["Goto"];
                p_sTimeOfReceipt = dic["TimeOfReceipt"];
                p_sApproverTempPassTitle = dic["ApproverTempPassTitle"];
                p_sRequesterID = dic["RequesterID"];
                p_sRequesterIDBank = dic["RequesterIDBank"];
                p_sRequesterName = dic["RequesterName"];
                p_sPCNickname = dic["PCNickname"];
                p_sPleaseClickApprovalURL = dic["PleaseClickApprovalURL"];
                p_sApproverWebpage = dic["ApproverWebpage"];
                p_sNoLastTempPasswordInfo = dic["NoLastTempPasswordInfo"];


                // The property name and the resource key differ here: the key is
                // ManageFingerPrint.
                p_sFingerprintsManagement = dic["ManageFingerPrint"];
                p_sRequestAuthApproval = dic["RequestAuthApproval"];

                p_sSearchingForUserInfo = dic["SearchingForUserInfo"];
                p_sRegisterFingerprint = dic["RegisterFingerprint"];
                p_sRemoveFingerprint = dic["RemoveFingerprint"];
                p_sNoFingerprintDevice = dic["NoFingerprintDevice"];
                p_sNoRegisterdFingerprintDevice = dic["NoRegisterdFingerprintDevice"];
                p_sFailRegisterFingerprintServer = dic["FailRegisterFingerprintServer"];
                p_sSuccessRegisterFingerprintServer = dic["SuccessRegisterFingerprintServer"];
                p_sPutFingerToDevice = dic["PutFingerToDevice"];
                p_sRegisteringFingerprint = dic["RegisteringFingerprint"];
                p_sSuccessRemoveFingerprintServer = dic["SuccessRemoveFingerprintServer"];
                p_sRegisterFingerprintCanceled = dic["RegisterFingerprintCanceled"];
                p_sFailedToAuth = dic["FailedToAuth"];
            }
            catch (Exception ex)
            {
                // A missing key is reported in a message box instead of stopping start-up.
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        void PostResetKr()
        {
            PostResetTexts(m_dicKr);
        }

        void PostResetEn()
        {
            PostResetTexts(m_dicEn);
        }

        /// <summary>
        /// Expects a root element with sections as children and entries inside each section. Each
        /// entry's element name is the key, and it must have both "kr" and "en" attributes, or
        /// Value throws.
        /// </summary>
        void LoadXml(string sXml)
        {
            byte[] buffer = AAMCSLibrary.Func.ReadByteResourceFile(System.Reflection.Assembly.GetExecutingAssembly(), sXml);
            System.Xml.Linq.XDocument xDoc = System.Xml.Linq.XDocument.Parse(System.Text.Encoding.UTF8.GetString(buffer));
            foreach (System.Xml.Linq.XElement xSec in xDoc.Elements())
            {
                foreach (System.Xml.Linq.XElement xPro in xSec.Elements())
                {
                    string sKey = xPro.Name.ToString();
                    string sKr = xPro.Attribute("kr").Value.ToString();
                    string sEn = xPro.Attribute("en").Value.ToString();

                    // The indexer overwrites, so a duplicate key keeps the last value read, and
                    // reloading the file is harmless.
                    m_dicKr[sKey] = sKr;
                    m_dicEn[sKey] = sEn;
                }
            }
        }



        /// <summary>
        /// The texts must be loaded before PostReset copies them into the properties, which is why
        /// the order is PreInit, PostInit, then the resets.
        /// </summary>
        public void Init(string sCulture)
        {
            PreInit();
            PostInit();

            PreReset(sCulture);
            PostReset(sCulture);
        }

        public void PreInit()
        {
        }

        public void PostInit()
        {
            LoadXml("AAMAgent.Resource.string.xml");
        }

        public void PreReset(string sCulture)
        {
            // As in Common.Init, anything without "ko" is treated as English.
            if (sCulture.Contains("ko"))
            {
                PreResetKr();
            }
            else
            {
                PreResetEn();
            }
        }

        void PreResetKr()
        {
        }

        void PreResetEn()
        {
        }

        public void PostReset(string sCulture)
        {
            if (sCulture.Contains("ko"))
            {
                PostResetKr();
            }
            else
            {
                PostResetEn();
            }
        }

        /// <summary>
        /// Switches language at run time. It does not reload the XML, so PostInit must already have
        /// run.
        /// </summary>
        public void Reset(string sCulture)
        {
            if (sCulture.Contains("ko"))
            {
                PreResetKr();
                PostResetKr();
            }
            else
            {
                PreResetEn();
                PostResetEn();
            }
        }
    }
}
