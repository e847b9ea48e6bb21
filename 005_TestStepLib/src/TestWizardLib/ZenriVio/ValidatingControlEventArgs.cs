using System;

namespace TestStepLib
{
    /// <summary>
    /// Arguments of <see cref="ValidatingControlEventHandler"/>: the sender is the control whose
    /// value is about to change, <see cref="Info"/> says to what and collects a refusal.
    /// </summary>
    public class ValidatingControlEventArgs : EventArgs
    {
        private readonly ControlValidationInfo mInfo;

        public ValidatingControlEventArgs(ControlValidationInfo info)
        {
            mInfo = info;
        }

        public ControlValidationInfo Info
        {
            get { return mInfo; }
        }
    }
}
