using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;
namespace AMWorkStation.Models
{
    public class StringModel : PropertyChangedBase
    {
        #region for StringModel
        public string p_sAAMUpdated1 { get { return GetValue(() => p_sAAMUpdated1); } set { SetValue(() => p_sAAMUpdated1, value); } }
        public string p_sAAMUpdated2 { get { return GetValue(() => p_sAAMUpdated2); } set { SetValue(() => p_sAAMUpdated2, value); } }
        public string p_sCancel { get { return GetValue(() => p_sCancel); } set { SetValue(() => p_sCancel, value); } }
        public string p_sConfirmNPW { get { return GetValue(() => p_sConfirmNPW); } set { SetValue(() => p_sConfirmNPW, value); } }
        public string p_sCurrentPW { get { return GetValue(() => p_sCurrentPW); } set { SetValue(() => p_sCurrentPW, value); } }
        public string p_sMsg1 { get { return GetValue(() => p_sMsg1); } set { SetValue(() => p_sMsg1, value); } }
        public string p_sMsg10 { get { return GetValue(() => p_sMsg10); } set { SetValue(() => p_sMsg10, value); } }
        public string p_sMsg11 { get { return GetValue(() => p_sMsg11); } set { SetValue(() => p_sMsg11, value); } }
        public string p_sMsg12 { get { return GetValue(() => p_sMsg12); } set { SetValue(() => p_sMsg12, value); } }
        public string p_sMsg13 { get { return GetValue(() => p_sMsg13); } set { SetValue(() => p_sMsg13, value); } }
        public string p_sMsg14 { get { return GetValue(() => p_sMsg14); } set { SetValue(() => p_sMsg14, value); } }
        public string p_sMsg15 { get { return GetValue(() => p_sMsg15); } set { SetValue(() => p_sMsg15, value); } }
        public string p_sMsg16 { get { return GetValue(() => p_sMsg16); } set { SetValue(() => p_sMsg16, value); } }
        public string p_sMsg17 { get { return GetValue(() => p_sMsg17); } set { SetValue(() => p_sMsg17, value); } }
        public string p_sMsg18 { get { return GetValue(() => p_sMsg18); } set { SetValue(() => p_sMsg18, value); } }
        public string p_sMsg19 { get { return GetValue(() => p_sMsg19); } set { SetValue(() => p_sMsg19, value); } }
        public string p_sMsg2 { get { return GetValue(() => p_sMsg2); } set { SetValue(() => p_sMsg2, value); } }
        public string p_sMsg20 { get { return GetValue(() => p_sMsg20); } set { SetValue(() => p_sMsg20, value); } }
        public string p_sMsg3 { get { return GetValue(() => p_sMsg3); } set { SetValue(() => p_sMsg3, value); } }
        public string p_sMsg4 { get { return GetValue(() => p_sMsg4); } set { SetValue(() => p_sMsg4, value); } }
        public string p_sMsg5 { get { return GetValue(() => p_sMsg5); } set { SetValue(() => p_sMsg5, value); } }
        public string p_sMsg6 { get { return GetValue(() => p_sMsg6); } set { SetValue(() => p_sMsg6, value); } }
        public string p_sMsg7 { get { return GetValue(() => p_sMsg7); } set { SetValue(() => p_sMsg7, value); } }
        public string p_sMsg8 { get { return GetValue(() => p_sMsg8); } set { SetValue(() => p_sMsg8, value); } }
        public string p_sMsg9 { get { return GetValue(() => p_sMsg9); } set { SetValue(() => p_sMsg9, value); } }
        public string p_sNewPW { get { return GetValue(() => p_sNewPW); } set { SetValue(() => p_sNewPW, value); } }
        public string p_sOK { get { return GetValue(() => p_sOK); } set { SetValue(() => p_sOK, value); } }
        public string p_sRecover { get { return GetValue(() => p_sRecover); } set { SetValue(() => p_sRecover, value); } }
        public string p_sRemove { get { return GetValue(() => p_sRemove); } set { SetValue(() => p_sRemove, value); } }
        public string p_sPasswordComplexity { get { return GetValue(() => p_sPasswordComplexity); } set { SetValue(() => p_sPasswordComplexity, value); } }
        public string p_sFailToConnectSSO { get { return GetValue(() => p_sFailToConnectSSO); } set { SetValue(() => p_sFailToConnectSSO, value); } }
        public string p_sResetPassword { get { return GetValue(() => p_sResetPassword); } set { SetValue(() => p_sResetPassword, value); } }
        public string p_sFailChangePassword { get{ return GetValue(() => p_sFailChangePassword); } set { SetValue(() => p_sFailChangePassword, value); } }
        #endregion
        #region for Post_ReSetUp
        Dictionary<string, string> m_dicKr = new Dictionary<string, string>();
        Dictionary<string, string> m_dicEn = new Dictionary<string, string>();
        void PostResetKr()
        {
            try
            {
                p_sAAMUpdated1 = m_dicKr["AAMUpdated1"];
                p_sAAMUpdated2 = m_dicKr["AAMUpdated2"];
                p_sCancel = m_dicKr["Cancel"];
                p_sConfirmNPW = m_dicKr["ConfirmNPW"];
                p_sCurrentPW = m_dicKr["CurrentPW"];
                p_sMsg1 = m_dicKr["Msg1"];
                p_sMsg10 = m_dicKr["Msg10"];
                p_sMsg11 = m_dicKr["Msg11"];
                p_sMsg12 = m_dicKr["Msg12"];
                p_sMsg13 = m_dicKr["Msg13"];
                p_sMsg14 = m_dicKr["Msg14"];
                p_sMsg15 = m_dicKr["Msg15"];
                p_sMsg16 = m_dicKr["Msg16"];
                p_sMsg17 = m_dicKr["Msg17"];
                p_sMsg18 = m_dicKr["Msg18"];
                p_sMsg19 = m_dicKr["Msg19"];
                p_sMsg2 = m_dicKr["Msg2"];
                p_sMsg20 = m_dicKr["Msg20"];
                p_sMsg3 = m_dicKr["Msg3"];
                p_sMsg4 = m_dicKr["Msg4"];
                p_sMsg5 = m_dicKr["Msg5"];
                p_sMsg6 = m_dicKr["Msg6"];
                p_sMsg7 = m_dicKr["Msg7"];
                p_sMsg8 = m_dicKr["Msg8"];
                p_sMsg9 = m_dicKr["Msg9"];
                p_sNewPW = m_dicKr["NewPW"];
                p_sOK = m_dicKr["OK"];
                p_sRecover = m_dicKr["Recover"];
                p_sRemove = m_dicKr["Remove"];
                p_sPasswordComplexity = m_dicKr["PasswordComplexity"];
                p_sFailToConnectSSO = m_dicKr["FailToConnectSSO"];
                p_sResetPassword = m_dicKr["ResetPassword"];
                p_sFailChangePassword = m_dicKr["FailChagnePassword"];
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        void PostResetEn()
        {
            try
            {
                p_sAAMUpdated1 = m_dicEn["AAMUpdated1"];
                p_sAAMUpdated2 = m_dicEn["AAMUpdated2"];
                p_sCancel = m_dicEn["Cancel"];
                p_sConfirmNPW = m_dicEn["ConfirmNPW"];
                p_sCurrentPW = m_dicEn["CurrentPW"];
                p_sMsg1 = m_dicEn["Msg1"];
                p_sMsg10 = m_dicEn["Msg10"];
                p_sMsg11 = m_dicEn["Msg11"];
                p_sMsg12 = m_dicEn["Msg12"];
                p_sMsg13 = m_dicEn["Msg13"];
                p_sMsg14 = m_dicEn["Msg14"];
                p_sMsg15 = m_dicEn["Msg15"];
                p_sMsg16 = m_dicEn["Msg16"];
                p_sMsg17 = m_dicEn["Msg17"];
                p_sMsg18 = m_dicEn["Msg18"];
                p_sMsg19 = m_dicEn["Msg19"];
                p_sMsg2 = m_dicEn["Msg2"];
                p_sMsg20 = m_dicEn["Msg20"];
                p_sMsg3 = m_dicEn["Msg3"];
                p_sMsg4 = m_dicEn["Msg4"];
                p_sMsg5 = m_dicEn["Msg5"];
                p_sMsg6 = m_dicEn["Msg6"];
                p_sMsg7 = m_dicEn["Msg7"];
                p_sMsg8 = m_dicEn["Msg8"];
                p_sMsg9 = m_dicEn["Msg9"];
                p_sNewPW = m_dicEn["NewPW"];
                p_sOK = m_dicEn["OK"];
                p_sRecover = m_dicEn["Recover"];
                p_sRemove = m_dicEn["Remove"];
                p_sPasswordComplexity = m_dicEn["PasswordComplexity"];
                p_sFailToConnectSSO = m_dicEn["FailToConnectSSO"];
                p_sResetPassword = m_dicEn["ResetPassword"];
                p_sFailChangePassword = m_dicEn["FailChagnePassword"];
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        #endregion
        #region for Read to xml
        byte[] ReadFully(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
        byte[] ReadByteResourceFile(Assembly assem, string filename)
        {
            var resourceName = filename;
            using (Stream stream = assem.GetManifestResourceStream(resourceName))
            {
                return ReadFully(stream);
            }
        }
        void LoadXml(string sXml)
        {
            Assembly assem = Assembly.GetExecutingAssembly();
            byte[] result = ReadByteResourceFile(assem, sXml);
            String sXml2 = Encoding.UTF8.GetString(result);
            XDocument doc_Cps = XDocument.Parse(sXml2);
            IEnumerable<XElement> xElements_C = doc_Cps.Elements();
            foreach (var pages in xElements_C)
            {
                IEnumerable<XElement> xElements_Page = pages.Elements();
                foreach (var page in xElements_Page)
                {
                    string sName = page.Name.ToString();
                    string sKr = page.Attribute("kr").Value.ToString();
                    string sEn = page.Attribute("en").Value.ToString();
                    m_dicKr[sName] = sKr;
                    m_dicEn[sName] = sEn;
                }
            }
        }
        #endregion
        /// <summary>
        /// for setup (Korean, English Reset)
        /// </summary>
        /// <param name="sCulture">Setup Language</param>
        public void Init(string sCulture)
        {
            try
            {
                PreInit();
                PostInit();
                PreReset(sCulture);
                PostReset(sCulture);
            }
            catch (Exception ex)
            {
                string sEx = ex.ToString();
            }
        }
        public void PreInit()
        {
        }
        /// <summary>
        /// Loads the language strings from the embedded resource
        /// </summary>
        public void PostInit()
        {
            LoadXml("AMWorkStation.Resources.string_post.xml");
        }
        /// <summary>
        /// for setup Reset Language
        /// </summary>
        /// <param name="sCulture">Setup Language</param>
        public void PreReset(string sCulture)
        {
            if(sCulture.Contains("ko"))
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
        public void PostReset(String sCulture)
        {
            if(sCulture.Contains("ko"))
            {
                PostResetKr();
            }
            else
            {
                PostResetEn();
            }
        }
        /// <summary>
        /// For Language Button Reset
        /// </summary>
        /// <param name="sCulture">Button Language</param>
        public void Reset(String sCulture)
        {
            if(sCulture.Contains("ko"))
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
