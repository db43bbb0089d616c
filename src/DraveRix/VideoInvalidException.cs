/*
 * Exception for missing or invalid video info in the config; it reports one fixed message and can
 * be caught as ResourceInvalidException.
 */
namespace DraveRix {
    public class VideoInvalidException : ResourceInvalidException
    {
        private const string Error_Message = "[Unity] Can't found valid video info in config.";

        public VideoInvalidException()
        {

        }

        public override string Message
        {
            get
            {
                return Error_Message;
            }
        }
    }
}
