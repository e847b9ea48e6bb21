namespace TestStepLib
{
    /// <summary>
    /// What a configuration control is about to change, and the answer of whoever validates it:
    /// a validator that does not accept the new value calls <see cref="Refuse"/> with the reason,
    /// which is shown to the user (or returned to the remote client).
    /// </summary>
    public class ControlValidationInfo
    {
        private readonly string mVariableName;
        private readonly string mCurrentValue;
        private readonly string mNewValue;
        private bool mRefused;
        private string mReason = string.Empty;

        public ControlValidationInfo(string variableName, string currentValue, string newValue)
        {
            mVariableName = variableName;
            mCurrentValue = currentValue;
            mNewValue = newValue;
        }

        /// <summary>The Config variable that holds the control's value.</summary>
        public string VariableName
        {
            get { return mVariableName; }
        }

        /// <summary>The value in force before the change.</summary>
        public string CurrentValue
        {
            get { return mCurrentValue; }
        }

        /// <summary>The value the user (or remote client) asks for.</summary>
        public string NewValue
        {
            get { return mNewValue; }
        }

        /// <summary>True until a validator refuses the new value.</summary>
        public bool IsValid
        {
            get { return !mRefused; }
        }

        /// <summary>Why the new value was refused; empty while it is valid.</summary>
        public string Reason
        {
            get { return mReason; }
        }

        /// <summary>Refuses the new value; the control keeps its current value.</summary>
        public void Refuse(string reason)
        {
            mRefused = true;
            mReason = reason ?? string.Empty;
        }
    }
}
