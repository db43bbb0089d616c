/*
 * Builds a form request in steps and reports its completion by message. A caller clears the form
 * with CreateRequestImpl, adds name=value fields, then calls SendImpl, which passes the form to
 * the web service manager. The callback stores the response text, or null on error, and sends
 * HandlingMethodName to ReceivingHandler. Every call is ignored while a request is in flight, so
 * fields cannot change and a second send cannot start until the response arrives.
 */
using System;

using UnityEngine;

namespace DraveRix
{
    // Encapsulation of WWWForm and www.
    public class HttpBehaviour : MonoBehaviour, ZenbeRio.IHTTP
    {
        #region Fields

        private WWWForm m_Form;
        private HttpState m_Status;

        #endregion // Fields

        #region Properties

        // For receiving finish sending message.
        public Transform ReceivingHandler { get; set; }
        public string HandlingMethodName { get; set; }
        public string HandlingMethodParam { get; set; }

        /// <summary>
        /// Created on the first added field; SendImpl passes m_Form itself, so a request with no
        /// fields sends a null form.
        /// </summary>
        private WWWForm Form
        {
            get
            {
                if (m_Form == null)
                {
                    m_Form = new WWWForm();
                }
                return m_Form;
            }
        }

        public string ResponseContent { get; private set; }

        public bool IsSending { get { return m_Status == HttpState.Sending; } }

        #endregion // Properties

        #region HTTP Methods

        // Create a new http request(Clear form).
        public void CreateRequestImpl()
        {
            if (m_Status == HttpState.Sending)
            {
                return;
            }

            // Dropping the form here makes the next AddFieldInternal start a fresh WWWForm through
            // Form.
            m_Status = HttpState.Init;
            m_Form = null;
        }

        // Add a new field (fieldname = fieldcontent) to form.
        public void AddFieldImpl(string fieldNameAndContent)
        {
            if (m_Status == HttpState.Sending)
            {
                return;
            }

            if (string.IsNullOrEmpty(fieldNameAndContent))
            {
                throw new ArgumentException();
            }

            // The text splits at the first '=': "a=b=c" gives name "a" and content "b=c", "a="
            // gives empty content, and "=b" (index 0) or text without '=' (index -1) throws.
            var charIndex = fieldNameAndContent.IndexOf("=");
            if (charIndex <= 0)
            {
                throw new ArgumentException();
            }

            AddFieldInternal(fieldNameAndContent.Substring(0, charIndex), (charIndex == fieldNameAndContent.Length + 1) ? string.Empty : fieldNameAndContent.Substring(charIndex + 1));
        }

        public void AddFieldInternal(string fieldName, string content)
        {
            if (m_Status == HttpState.Sending)
            {
                return;
            }

            if (string.IsNullOrEmpty(fieldName) || content == null)
            {
                throw new ArgumentException();
            }

            Form.AddField(fieldName, content);
        }

        // Send form to url.
        public void SendImpl(string url)
        {
            if (m_Status == HttpState.Sending)
            {
                return;
            }

            m_Status = HttpState.Sending;
            // ReceivingHandler, HandlingMethodName and HandlingMethodParam are read only when the
            // response arrives, so they must be set by then.
            WebServiceManager.Instance.WebRequest(url, m_Form,
            (sender, args) =>
            {
                var respondArgs = args as WebServiceManager.WebRespondEventArgs;
                // A null Error counts as success; any error clears ResponseContent so text from an
                // earlier request is not reported again.
                if (respondArgs.Error == null)
                {
                    m_Status = HttpState.Successed;
                    ResponseContent = respondArgs.Text;
                }
                else
                {
                    m_Status = HttpState.Failed;
                    ResponseContent = null;
                }
                // The handler is notified on both success and failure; a failure leaves
                // ResponseContent null.
                ReceivingHandler.SendMessage(HandlingMethodName, HandlingMethodParam);
            }, -1f);
        }

        #endregion // HTTP Methods

        private enum HttpState
        {
            Init,
            Sending,
            Successed,
            Failed,
        }
    }
}
