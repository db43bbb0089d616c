/*
 * Reports an app session to TalkingDataPlugin: Start opens it with logging and exception reporting
 * on, OnDestroy closes it, and two static methods forward account events.
 */
using UnityEngine;
using DraveRix;

namespace TalkingData
{
    public class TalkingDataManager : MonoBehaviour
    {
        static TalkingDataManager _self;

        // Use this for initialization
        void Start()
        {
            _self = this;
            TalkingDataPlugin.SetLogEnabled(true);
            // The session is tagged with the channel name that NativeUIPlugin returns.
            TalkingDataPlugin.SessionStarted("YOUR_TALKINGDATA_APP_ID", NativeUIPlugin.GetChannelName());
            TalkingDataPlugin.SetExceptionReportEnabled(true);
        }

        // Update is called once per frame
        void Update()
        {

        }

        void OnDestroy(){
            TalkingDataPlugin.SessionStoped();
        }

        public static void OnRegister(string acounid,string name)
        {
            // Registration is sent as an anonymous account, while OnLogin below uses TYPE1 for the
            // same kind of id.
            TalkingDataPlugin.OnRegister(acounid, TalkingDataAccountType.ANONYMOUS, name);
        }
        public static void OnLogin(string acounid, string name)
        {
            TalkingDataPlugin.OnLogin(acounid, TalkingDataAccountType.TYPE1, name);
        }

    }


}
