/*
 * Enumerations for UI event triggers, tween play direction, and the conditions for enabling or
 * disabling targets around playback.
 */
namespace AnimationOrTween 
{
	public enum Trigger
	{
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}
	public enum Direction
	{	
	    /// <summary>
	    /// The values are signed, so -1, 0 and 1 stand for reverse, toggle and forward.
	    /// </summary>
	    Reverse = -1, 
		Toggle = 0,	
		Forward = 1, 
	}
	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
	}
	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}
}
