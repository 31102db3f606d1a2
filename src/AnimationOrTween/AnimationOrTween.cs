/*
 * Enums for play direction, the UI events that trigger playback, and enable/disable conditions;
 * DisableCondition's -1 and 1 match Direction's Reverse and Forward.
 */
namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward =1,
	}

	public enum Trigger{
		OnClick ,

		OnHover ,

		OnPress ,

		OnHoverTrue,

		OnHoverFalse,

		OnPressTrue,

		OnPressFalse,

		OnActivate ,

		OnActivateTrue,

		OnActivateFalse,

		OnDoubleClick ,
	
		OnSelect , 

		OnSelectTrue ,
	
		OnSelectFalse
	}

	public enum EnableCondition{
		DoNothing,

		EnableThenPlay
	}

	public enum DisableCondition{
		DisableAfterReverse = -1,

		DoNotDisable =0,

		DisableAfterForward = 1
	}
}
