/*
 * Shows a message box during a test run and records which button the user picked. The XML
 * constructor copies the first non-empty Title, Message, Wrap, Buttons, DefaultButton, MessageType
 * and Url elements over the field defaults. ImplementPerformStep then substitutes variables and
 * parses each text into its enum or bool, aborting the test with Test.AbortTestException on any
 * text it cannot parse. An OK-only box goes through UserMsg.Tell and any other button set through
 * UserMsg.Ask; in both cases the outcome is written to the configuration variable
 * MessageBoxStepResult.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using RalroTra;
using Agilent.Infiniium.AppFW.Remote;

namespace TestStepLib.Steps
{
    public class MessageBoxStep : TestStep
    {
        /// <summary>
        /// Caption and body text; both pass through Eval.SubstituteVars before display, so they may
        /// contain variable references.
        /// </summary>
        public string Title;
        public string Message;
        /// <summary>
        /// Passed to UserMsg.Ask as written, without variable substitution, and not used for
        /// OK-only boxes.
        /// </summary>
        public string Url;
        /// <summary>
        /// Parsed with bool.Parse at run time without variable substitution, so it must read True
        /// or False in any letter case.
        /// </summary>
        public string Wrap = "True";
        /// <summary>
        /// Name of a MessageBoxButtons member, matched case-insensitively after variable
        /// substitution.
        /// </summary>
        public string Buttons = "OK";
        /// <summary>
        /// Empty means a default is picked from the button set at run time, as Button1, Button2 or
        /// Button3.
        /// </summary>
        public string DefaultButton = "";
        /// <summary>
        /// Name of a UserMsg.EMsgType member; it only affects OK-only boxes but is parsed for every
        /// box, so an unknown name aborts any step.
        /// </summary>
        public string MessageType = "Error";

        public MessageBoxStep()
        {
        }

        /// <summary>
        /// GetElementsByTagName searches all descendants, so each setting is taken from the first
        /// matching element at any depth; a missing element or one with empty text keeps the
        /// field's current default.
        /// </summary>
        public MessageBoxStep(XmlElement xmlImplementation)
            : base(xmlImplementation)
        {
            if (xmlImplementation != null)
            {
                string implStr;
                XmlNodeList implList;

                // Get title
                implList = xmlImplementation.GetElementsByTagName("Title");
                if (implList.Count > 0)
                {
                    implStr = implList[0].InnerText;
                    if (!String.IsNullOrEmpty(implStr))
                    {
                        this.Title = implStr;
                    }
                }

                // Get message
                implList = xmlImplementation.GetElementsByTagName("Message");
                if (implList.Count > 0)
                {
                    implStr = implList[0].InnerText;
                    if (!String.IsNullOrEmpty(implStr))
                    {
                        this.Message = implStr;
                    }
                }

                // Get wrap
                implList = xmlImplementation.GetElementsByTagName("Wrap");
                if (implList.Count > 0)
                {
                    implStr = implList[0].InnerText;
                    if (!String.IsNullOrEmpty(implStr))
                    {
                        this.Wrap = implStr;
                    }
                }

                // Get buttons
                implList = xmlImplementation.GetElementsByTagName("Buttons");
                if (implList.Count > 0)
                {
                    implStr = implList[0].InnerText;
                    if (!String.IsNullOrEmpty(implStr))
                    {
                        this.Buttons = implStr;
                    }
                }
                
                // Get default button
                implList = xmlImplementation.GetElementsByTagName("DefaultButton");
                if (implList.Count > 0)
                {
                    implStr = implList[0].InnerText;
                    if (!String.IsNullOrEmpty(implStr))
                    {
                        this.DefaultButton = implStr;
                    }
                }

                // Get message type
                implList = xmlImplementation.GetElementsByTagName("MessageType");
                if (implList.Count > 0)
                {
                    implStr = implList[0].InnerText;
                    if (!String.IsNullOrEmpty(implStr))
                    {
                        this.MessageType = implStr;
                    }
                }


                // Get Url
                implList = xmlImplementation.GetElementsByTagName("Url");
                if (implList.Count > 0)
                {
                    string url = implList[0].InnerText;
                    if (!String.IsNullOrEmpty(url))
                    {
                        this.Url = url;
                    }
                }
            }
        }

        public override bool ImplementPerformStep()
        {
            string localTitle = Eval.SubstituteVars(Title);
            string localMessage = Eval.SubstituteVars(Message);
            string localButtons = Eval.SubstituteVars(Buttons);
            MessageBoxButtons messageBoxButtonType = MessageBoxButtons.OK;
            try
            {
                // Enum.Parse also accepts numeric text, so a value such as "7" parses without
                // error but matches no case below and reaches the default branch.
                messageBoxButtonType = (MessageBoxButtons)Enum.Parse(typeof(MessageBoxButtons), localButtons, true);
            }
            catch (ArgumentException)
            {
                string err = "Unknown message box button type: " + localButtons;
                throw new Test.AbortTestException(err);
            }
            string localDefaultButton = Eval.SubstituteVars(DefaultButton);
            // Fills in the default button only when none was given: Button1 for OK and
            // AbortRetryIgnore, Button2 for OKCancel, RetryCancel and YesNo, Button3 for
            // YesNoCancel. For example Buttons "yesno" with an empty DefaultButton gives Button2.
            switch (messageBoxButtonType)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    if (localDefaultButton == "")
                    {
                        localDefaultButton = "Button1";
                    }
                    break;
                case MessageBoxButtons.OK:
                    if (localDefaultButton == "")
                    {
                        localDefaultButton = "Button1";
                    }
                    break;
                case MessageBoxButtons.OKCancel:
                    if (localDefaultButton == "")
                    {
                        localDefaultButton = "Button2";
                    }
                    break;
                case MessageBoxButtons.RetryCancel:
                    if (localDefaultButton == "")
                    {
                        localDefaultButton = "Button2";
                    }
                    break;
                case MessageBoxButtons.YesNo:
                    if (localDefaultButton == "")
                    {
                        localDefaultButton = "Button2";
                    }
                    break;
                case MessageBoxButtons.YesNoCancel:
                    if (localDefaultButton == "")
                    {
                        localDefaultButton = "Button3";
                    }
                    break;
                default:
                    {
                        string err = "MessageBoxStep used an unknown message box button type: " + localButtons;
                        throw new Test.AbortTestException(err);
                    }
            }
            bool wrap;
            try
            {
                wrap = bool.Parse(Wrap);
            }
            catch (FormatException)
            {
                string err = "MessageBoxStep used an unknown wrap: " + Wrap;
                throw new Test.AbortTestException(err);
            }
            MessageBoxDefaultButton defaultButtonType = MessageBoxDefaultButton.Button1;
            try
            {
                // A given default button that is not a MessageBoxDefaultButton name, for example
                // "Button9", aborts the test here, even for an OK-only box where the value is
                // never shown.
                defaultButtonType = (MessageBoxDefaultButton)Enum.Parse(typeof(MessageBoxDefaultButton), localDefaultButton, true);
            }
            catch (ArgumentException)
            {
                string err = "MessageBoxStep used an unknown message box default button: " + localDefaultButton;
                throw new Test.AbortTestException(err);
            }
            string localMessageType = Eval.SubstituteVars(MessageType);
            UserMsg.EMsgType messageTypeEnum;
            try
            {
                messageTypeEnum = (UserMsg.EMsgType) Enum.Parse(typeof(UserMsg.EMsgType), localMessageType, true);
            }
            catch (ArgumentException)
            {
                string err = "MessageBoxStep used an unknown message type: " + localMessageType;
                throw new Test.AbortTestException(err);
            }

            // Stays None on the OK-only path because Tell returns no choice, so the stored
            // variable then reads "None".
            DialogResult result = DialogResult.None;
            //Put up the MessageBox and return the choice the user made
            if (messageBoxButtonType == MessageBoxButtons.OK)
            {
                TellArgs args = new TellArgs();
                args.Caption = localTitle;
                args.Message = localMessage;
                args.MessageType = messageTypeEnum;
                args.Wrap = wrap;
                UserMsg.Tell(args);
            }
            else
            {
                MessageEventArgs args = new MessageEventArgs();
                args.Caption = localTitle;
                args.Message = localMessage;
                args.Buttons = messageBoxButtonType;
                args.DefaultButton = defaultButtonType;
                args.Url = Url;
                args.Wrap = wrap;

                result = UserMsg.Ask(args);
            }
            // ToString gives the DialogResult member name, such as "Yes" or "Cancel", which later
            // steps can read back from this variable.
            Config.GetInstance().SetVariable("MessageBoxStepResult", result.ToString());      //always store the result

            // The step reports success whenever the box was shown; the user's choice does not
            // change the return value.
            return true;
        }
    }
}
