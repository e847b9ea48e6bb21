/*
 * Decides whether a run-until event may be used under the current run settings, and explains why
 * when it can't. Each concrete rule answers both IsAvailable and a matching requirements message.
 * The store-mode rule checks RunMgr.I.StoreMode against an allow list or a deny list. The allow
 * list wins whenever it is non-empty.
 */
using System;
using System.Collections.Generic;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using TestStepLib.Objects;

namespace TestStepLib.RunUntil
{
  public abstract class RunEventAvailability
  {
    public ITestNameProvider TestNameProvider
    {
      get
      {
        return mTestNameProvider;
      }
      set
      {
        mTestNameProvider = value;
      }
    }

    public ISelectedTestIdsProvider SelectedTestIdProvider
    {
      get
      {
        return mSelectedTestIdProvider;
      }
      set
      {
        mSelectedTestIdProvider = value;
      }
    }

    public abstract bool IsAvailable ();
    public abstract string MakeAvailabilityRequirementsMessage ();

    private ISelectedTestIdsProvider mSelectedTestIdProvider;
    private ITestNameProvider mTestNameProvider;
  }

  public class RunEventAvailabilityStoreMode : RunEventAvailability
  {
    public List<RunMgr.StoreModeType> SupportedStoreModes
    {
      get { return mSupportedStoreModes; }
      set { mSupportedStoreModes = value; }
    }

    public List<RunMgr.StoreModeType> UnsupportedStoreModes
    {
      get { return mUnsupportedStoreModes; }
      set { mUnsupportedStoreModes = value; }
    }

    /// <summary>
    /// The deny list is consulted only when the allow list is empty. For example, an empty allow
    /// list with a deny list of {Best} returns true for every mode except Best.
    /// </summary>
    public override bool IsAvailable()
    {
      if (SupportedStoreModes.Count > 0)
      {
        return SupportedStoreModes.Contains(RunMgr.I.StoreMode);
      }
      else if (UnsupportedStoreModes.Count > 0)
      {
        return !UnsupportedStoreModes.Contains(RunMgr.I.StoreMode);
      }
      else
      {
        // Both lists being empty is treated as a configuration error rather than as "always
        // available".
        throw new InvalidConfigActionException("StoreMode availability rule has no supported or unsupported modes.");
      }
    }

    public override string MakeAvailabilityRequirementsMessage()
    {
      // Rebuilds the allowed set so the message matches IsAvailable: either the allow list as is,
      // or every StoreModeType value minus the deny list. Here, both lists being empty does not
      // throw and lists every mode.
      var supportedModes = new List<RunMgr.StoreModeType>();
      if (SupportedStoreModes.Count > 0)
      {
        supportedModes.AddRange(SupportedStoreModes);
      }
      else
      {
        foreach (RunMgr.StoreModeType mode in Enum.GetValues(typeof(RunMgr.StoreModeType)))
        {
          if (!UnsupportedStoreModes.Contains(mode))
          {
            supportedModes.Add(mode);
          }
        }
      }

      string message = "This event can only be used with the ";
      // One allowed mode gets an inline sentence. Otherwise each mode goes on its own tab-indented
      // line.
      if (supportedModes.Count == 1)
      {
        message += ("\"" + supportedModes[0] + "\" Store Mode (See 'Run Tests' tab)");
      }
      else
      {
        message += "following Store Modes (See 'Run Tests' tab):";
        foreach (RunMgr.StoreModeType mode in supportedModes)
        {
          message += "\n\t" + mode;
        }

        message += "\n";
      }

      return message;
    }

    /// <summary>
    /// Both lists start empty, so one must be filled before IsAvailable is called.
    /// </summary>
    private List<RunMgr.StoreModeType> mSupportedStoreModes = new List<RunMgr.StoreModeType>();
    private List<RunMgr.StoreModeType> mUnsupportedStoreModes = new List<RunMgr.StoreModeType>();
  }
}
