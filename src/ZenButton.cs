/*
 * Drives an UnlockableButton from the zen unlock flag and the released bird count. It unlocks
 * outright when the flag is set, locks at zero birds, and otherwise fills to the count over
 * zenUnlockThreshold.
 */
using UnityEngine;

public class ZenButton : MonoBehaviour
{
	public UnlockableButton unlockableButton;
    private int lastCount = -1;

	void Start()
	{
		Refresh(true);
	}

	public void Refresh(bool immediate = false)
    {
		if (Singleton<GameManager>.Instance.unlockZenMode)
		{
			unlockableButton.SetUnlockProgress(1f);
			return;
		}

		int count = Singleton<GameInfo>.Instance.birdsReleased;
		int zenUnlockThresh = Singleton<GameManager>.Instance.zenUnlockThreshold;
		
		if(count == 0) //hacky way to make this update from a locked state
		{
			unlockableButton.SetLocked(immediate);
		}
		else
		{
			// An unchanged count is skipped so the fill does not restart. For example, 3 birds
			// against a threshold of 10 fill to 0.3, and counts at or over the threshold clamp to
			// 1 and unlock.
			if (count == lastCount) { return; }
			
			unlockableButton.SetUnlockProgress(count / (float)zenUnlockThresh, immediate);
		}

		lastCount = count;
	}
}
