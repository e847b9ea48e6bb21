/*
 * Defines a base class of application event hooks that a subclass can override selectively. Every
 * hook is a virtual no-op, except OnLoadProject, which returns ProjectAccess.Full. Every member
 * carries a link demand for unrestricted EnvironmentPermission, so under .NET Framework code
 * access security the immediate caller of each hook must hold full environment-variable
 * permission. The shown code does not raise these hooks or fix their order.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using RalroTra;
using TestStepLib.TestPlan;

namespace TestStepLib.Objects
{
    /// <summary>
    ///  This class is the base class for all events raised for application developers.
    /// </summary>
    public abstract class AppEventSink
    {
        /// <summary>
        /// A LinkDemand is checked once against the immediate caller when the call is linked, not
        /// by a stack walk at each call. The same attribute repeats on every hook below.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnAppStartup() { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnAppStarted() { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnAppShown(bool licensesPresent) { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnAppExit() { }

        /// <summary>
        /// A subclass that does not override this hook grants full access to every project. The
        /// base version ignores appVersion.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual ProjectAccess OnLoadProject(Version appVersion)
        {
            // Full is the permissive default; an override can return another ProjectAccess value
            // to restrict the project being loaded.
            return ProjectAccess.Full;
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnProjectLoaded() { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnStartingRun() { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnStartingTrial() { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnStartingPermutation() { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnStartingTest() { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnRunEnded() { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnUserDebugModeChanged(bool isDebugMode) { }

        /// <summary>
        /// The default does not touch info, so validation gives whatever result info already holds
        /// unless a subclass changes it.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnValidatingControl(OneOfNCombo cbo, ControlValidationInfo info) { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnControlChanging(OneOfNCombo cbo) { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnControlPoppingUp(OneOfNCombo cbo) { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnStartingTestGroup(string testGroupName, int testID) { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnConnectionChanging(string newConnectionName) { }

        /// <summary>
        /// The base version ignores the disconnected device; an override receives the Sicl
        /// connection object itself.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnExternalDeviceDisconnected(Sicl device) { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnSupportLayerLoaded() { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnNewProjectCreated() { }

        /// <summary>
        /// Several run event names can arrive in one call. The base version ignores the list,
        /// whether it is empty or null.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnRunEvent(List<string> runEventNames) { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnAppInfoLoaded() { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnNeedUserDefinedAppInfo() { }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void OnSavingProject() { }
    }
}
