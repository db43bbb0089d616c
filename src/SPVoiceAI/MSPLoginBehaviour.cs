using UnityEngine;
using IFlySDK;

namespace SPVoiceAI
{
    /// <summary>
    /// Logs in to the MSC service when added and logs out when destroyed, so the recognition,
    /// QA and synthesis sessions of the hub can open.
    /// </summary>
    public class MSPLoginBehaviour : MonoBehaviour
    {
        //应用ID
        public string AppID = string.Empty;

        //是否已登录
        private bool m_isLogin;

        //登录
        void Awake()
        {
            string login_params = "appid = " + AppID + ", work_dir = " + Application.persistentDataPath;
            int errorCode = MSCDLL.MSPLogin(null, null, login_params);
            m_isLogin = MSPLOG.Debug("MSPLogin", errorCode);
        }

        //登出
        void OnDestroy()
        {
            if (m_isLogin)
            {
                MSPLOG.Debug("MSPLogout", MSCDLL.MSPLogout());
            }
        }
    }
}
