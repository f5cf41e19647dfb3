/*
 * Holds the debug options for an SRDebug panel. Properties and methods are grouped by Category and
 * act directly on GameManager and GameInfo singletons. Access goes through the single static
 * Current instance. Actions that change the game (unlocking zen mode, finishing a level, deleting
 * saves) close the debug panel if it is open. Nested attributes carry editor metadata: value
 * range, step size, sort priority and display name. PropertyChanged lets listeners hear about
 * option changes through OnPropertyChanged.
 */
using System;
using System.ComponentModel;

public class SROptions
{
    // Singleton Instance
    #region

    private static readonly SROptions _current = new SROptions();

    /// <summary>
    /// Returns the one instance created when the type is initialised.
    /// </summary>
    public static SROptions Current
    { 
        get{ return _current; } 
    }

    #endregion

    #region Game Manager Options

    [Category("GameManager - Options")]
    public bool SkipTutorial
    { 
        // Reads and writes GameManager's field directly, so panel edits take effect immediately.
        get{ return GameManager.Instance.skipTutorial; } 
        set{ GameManager.Instance.skipTutorial = value; } 
    }

    [Category("GameManager - Options")]
    public void UnlockZenMode()
    { 
        GameManager.Instance.unlockZenMode = true;

        // Finds one ZenButton in the scene and refreshes it so the unlock shows up; when none
        // exists only the flag changes.
        var zenButton = UnityEngine.Object.FindObjectOfType<ZenButton>();

        if(zenButton != null)
            zenButton.Refresh(false);

        if(SRDebug.Instance.IsDebugPanelVisible)
            SRDebug.Instance.HideDebugPanel();
    }

    #endregion

    #region Game Manager Ingame Options

    [Category("GameManager - InGame")]
    public void GiveMeMoreBirds(){ GameManager.Instance.DEBUG_SpawnExtraBirds(); }

    [Category("GameManager - InGame")]
    public void GiveMeAnEpicBird(){ GameManager.Instance.DEBUG_MakeABirdEpic(); }

    [Category("GameManager - InGame")]
    public void FinishCurrentLevel()
    {
        // Triggers the end sequence when a trigger is found in the scene; otherwise only the panel
        // is closed.
        var endSequence = UnityEngine.Object.FindObjectOfType<EndSequenceTrigger>();

        if(endSequence != null)
            endSequence.Trigger();

        if(SRDebug.Instance.IsDebugPanelVisible)
            SRDebug.Instance.HideDebugPanel();
    }

    #endregion

    #region Game Info Options

    [Category("GameInfo")]
    public void DeleteSavedData()
    {
        GameInfo.Instance.DEBUG_DeleteSavedData();

        if(SRDebug.Instance.IsDebugPanelVisible)
            SRDebug.Instance.HideDebugPanel();
    }

    #endregion

    // Local Editor Attributes
    #region

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NumberRangeAttribute : Attribute 
    {
        /// <summary>
        /// Upper bound of the allowed range for the marked property; Min is the lower bound.
        /// </summary>
        public readonly double Max;
        public readonly double Min;

        public NumberRangeAttribute(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IncrementAttribute : Attribute
    {
        /// <summary>
        /// Step size for adjusting the marked numeric property.
        /// </summary>
        public readonly double Increment;

        public IncrementAttribute(double increment)
        {
            Increment = increment;
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class SortAttribute : Attribute
    {
        /// <summary>
        /// Ordering value for the marked member in the panel.
        /// </summary>
        public readonly int SortPriority;

        public SortAttribute(int priority)
        {
            SortPriority = priority;
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class DisplayNameAttribute : Attribute
    {
        /// <summary>
        /// Label shown in place of the member's own name.
        /// </summary>
        public readonly string Name;

        public DisplayNameAttribute(string name)
        {
            Name = name;
        }
    }

    #endregion

    public event SROptionsPropertyChanged PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
        // Without subscribers nothing is raised. Listeners get this instance and the changed
        // property's name.
        if (PropertyChanged != null)
        {
            PropertyChanged(this, propertyName);
        }
    }

}
