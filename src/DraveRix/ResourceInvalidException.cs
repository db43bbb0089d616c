/*
 * Exception thrown when a resource group has no valid resources object; its Message always returns
 * one fixed text, and the bundle and video exceptions derive from it.
 */
using System;

namespace DraveRix {
    public class ResourceInvalidException: Exception
    {
        private const string Error_Message = "[Unity] Can't found valid resource info in config.";

        public ResourceInvalidException()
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
