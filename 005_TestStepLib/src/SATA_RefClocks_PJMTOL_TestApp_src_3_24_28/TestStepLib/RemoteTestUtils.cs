using System;
using RalroTra;
using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using TestStepLib.Objects;

namespace TestStepLib
{
    /// <summary>Global utilities class for Remote DataCollect. </summary>
    public class RemoteTestUtils
    {


        /// <summary>Get or set the ExistingResultsAction flag no matter if user connected normally or remotely</summary>
        public static ExistingResultsAction ExistingResultsAction 
        {
            get { return sExistingResultsAction; }
            set
            {
                sExistingResultsAction = value;
            }
        }

        private static ExistingResultsAction sExistingResultsAction = ExistingResultsAction.Append;

        static CustomPromptAction sRemoteUserConnectionPromptAction = CustomPromptAction.Display;
        /// <summary>Get or set the user notification prompt when clear on connect is taking 10 seconds using APP FW pre-FW.6.85 and GUIWrapper </summary>
        /// <remarks>If this method is used before remote FW.6.85, then dependent apps are required to set CustomPromptAction to CustomActionUseDefaultPromptAndAction in order to show this notification because the preFW.6.85 GUI Wrapper just sets CustomActionUseDefaultPromptAndAction default action and Dependent apps can't set the default action.</remarks>
        public static CustomPromptAction RemoteUserConnectionPromptAction
        {
            // If the AM is in "Suppress All Messages" mode, user messaging is disabled here,
            // so the test doesn't have to worry about whether it's in that mode or not.
            get
            {
                if (UserMsg.RemoteSuppressAllMessages)
                {
                    return CustomPromptAction.AutoRespond;
                }
                return sRemoteUserConnectionPromptAction;
            }
            set
            {
                sRemoteUserConnectionPromptAction = value;
            }
        }

        static CustomPromptAction sRemoteUserSignalCheckFailAction = CustomPromptAction.Display;
        /// <summary>Get or set the user notification prompt when the signal check fails</summary>
        public static CustomPromptAction RemoteUserSignalCheckFailAction
        {
            // If the AM is in "Suppress All Messages" mode, user messaging is disabled here,
            // so the test doesn't have to worry about whether it's in that mode or not.
            get
            {
                if (UserMsg.RemoteSuppressAllMessages)
                {
                    return CustomPromptAction.AutoRespond;
                }
                return sRemoteUserSignalCheckFailAction;
            }
            set
            {
                sRemoteUserSignalCheckFailAction = value;
            }
        }

        /// <summary>Get a new object 'RemoteException' by checking if the object indicated by the input parameter 'e' has the type 'RemoteException'</summary>
        public static Exception HandleRemoteException(Exception e)
        {
            Exception newException = e;
            if(!RemoteAppUtils.IsRemote)
                return null;

            while (null != newException.InnerException)
            {
                newException = newException.InnerException;
            }

            RemoteException re = newException as RemoteException;
            if (re == null)
            {
                if (RunMgr.I.UserStopped)
                {
                    newException = new TestCancelledException("Run stopped by user.");
                }
                else
                {
                    newException = new RemoteException(e.Message);
                }
            }
            return newException;
        }
    }
}
