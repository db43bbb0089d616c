namespace WelsaBex
{
    /// <summary>
    /// A message a bundle carries for the native side, saved under the key "Message".
    /// </summary>
    public class SPMessageStorage : VeldeTorSerializeBaseV2
    {
        private static readonly string Message_Save_Key = "Message";

        [System.NonSerialized]
        public string Message;

        public override void SaveFields()
        {
            base.SaveFields();

            AddSerializeVariable(Message_Save_Key, Message);
        }

        public override void ReadFields()
        {
            base.ReadFields();

            Message = GetSerializeVariable(Message_Save_Key);
        }
    }
}
