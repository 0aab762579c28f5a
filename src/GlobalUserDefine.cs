/*
 * Shared static flag; MainCharCtrl sets it at game end, clears it on reset.
 */
using UnityEngine;

public class GlobalUserDefine : MonoBehaviour 
{
	public static bool IsPauseMapScroll = false;
}
