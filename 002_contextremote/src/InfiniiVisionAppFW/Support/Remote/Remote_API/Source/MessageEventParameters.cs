using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using Agilent.Infiniium.AppFW.Remote.Exceptions;

namespace Agilent.Infiniium.AppFW.Remote
{

    /// <summary>
    /// Custom event args holding message parameters.
    /// </summary>
    [Serializable]
    [Browsable(true)]
    [Category("Advanced Remote Messaging")]
    public class MessageEventArgs : EventArgs
    {
        private string mData;
        private bool mDataRequired;
        private DialogResult mResponse;

        // user message parameters;
        private string mMessage;
        private bool mWrap = true;
        private string mCaption;
        private MessageBoxButtons mButtons;
        private MessageBoxDefaultButton mDefaultButton;
        private MessageBoxIcon mIcon;
        private string mUrl;
        private DialogResult mSuppressionResponse;

        /// <summary>
        /// Instantiate default event parameters.
        /// </summary>
        public MessageEventArgs()
        {
            //empty
        } // MessageEventArgs

        /// <summary>
        /// Gets/sets the message.
        /// </summary>
        public string Message
        {
            get { return mMessage; }
            set { mMessage = value; }
        } // Message

        /// <summary>
        /// Gets/sets whether to wrap the message.
        /// If true means to wrap the message box if it is too long.
        /// If false means to preserve newlines in the Message exactly as they were provided.
        /// </summary>
        public bool Wrap
        {
            get { return mWrap; }
            set { mWrap = value; }
        } // Wrap

        /// <summary>
        /// Gets/sets the caption.
        /// </summary>
        public string Caption
        {
            get { return mCaption; }
            set { mCaption = value; }
        } // Caption

        /// <summary>
        /// Gets/sets the buttons.
        /// </summary>
        public MessageBoxButtons Buttons
        {
            get { return mButtons; }
            set { mButtons = value; }
        } // Buttons

        /// <summary>
        /// Gets/sets the icon.
        /// </summary>
        public MessageBoxIcon Icon
        {
            get { return mIcon; }
            set { mIcon = value; }
        } // Icon

        /// <summary>
        /// Gets/sets the default button.
        /// </summary>
        public MessageBoxDefaultButton DefaultButton
        {
            get { return mDefaultButton; }
            set { mDefaultButton = value; }
        } // DefaultButton

        /// <summary>
        /// Gets/sets the button returned state if user selects to not show this message again.  
        /// The button chosen must be in the Buttons,
        /// or else MessageBox() will complain in the AteEventSink.OnMessage() handler.
        /// </summary>
        public DialogResult SuppressionResponse
        {
            get { return mSuppressionResponse; }
            set { mSuppressionResponse = value; }
        } // SuppressionResponse

        /// <summary>
        /// Gets/sets whether the controller is required to provide data with the response.
        /// </summary>
        [Browsable(false)]
        public bool DataRequired
        {
            get { return mDataRequired; }
            set { mDataRequired = value; }
        } // DataRequired

        /// <summary>
        /// Gets/sets the response area to be filled in by controller.
        /// </summary>
        public DialogResult Response
        {
            get { return mResponse; }
            set { mResponse = value; }
        } // Response

        /// <summary>
        /// Gets/sets the data area to be filled in by controller.
        /// </summary>
        public string Data
        {
            get { return mData; }
            set { mData = value; }
        } // Data

        /// <summary>
        /// A URL associated with the message.  If the user clicks 'Help',
        /// the application will launch this address.
        /// </summary>
        public string Url
        {
            get { return mUrl; }
            set { mUrl = value; }
        }

        /// <summary>
        /// Prints a user message event.
        /// </summary>
        /// <returns>String representation of object.</returns>
        public override string ToString()
        {
            string results = "Message='" + Message + "' Caption='" + Caption + "' Buttons=" + Buttons + " Icon=" + Icon + " DefaultButton=" +
                            DefaultButton + " Response=" + Response + " DataRequired=" + DataRequired + " Data=" + Data;

            return results;
        }

        /// <summary>
        /// Validates user message parameters.  If the parameters are invalid, it will throw an exception.
        /// </summary>
        public void Validate()
        {
            // check for bad suppression response
            bool found = (SuppressionResponse == System.Windows.Forms.DialogResult.None);

            // check the string representation of the buttons
            List<string> names = StringUtils.ParseMessageBoxButtonNames(Buttons.ToString());

            foreach (string name in names)
            {
                // check the string value of the suppression response
                if (SuppressionResponse.ToString() == name)
                {
                    found = true;
                }
            }

            if (!found)
            {
                string exceptionString = "A user message was configured with an invalid suppression response.\n" +
                                         "Available responses: " + Buttons +
                                         "Suppression response: " + SuppressionResponse +
                                         "Message:" + Message;
                throw new UserMessageResponseErrorException(exceptionString);
            } // if
        } // Validate
    } // MessageEventArgs class
} // Agilent.Infiniium.AppFW.Remote namespace
