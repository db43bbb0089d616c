/*
 * An exception thrown when an asset bundle node lacks a valid resource group or platform entry;
 * its Message always returns one fixed text.
 */
namespace DraveRix {
	public class BundleInvalidException : ResourceInvalidException{

        private const string Error_Message = "[Unity] Can't found valid bundle info in config.";

        public BundleInvalidException()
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
