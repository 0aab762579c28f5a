/*
 * An internal contract that exposes a read-only isSingletonObject flag to implementers.
 */
using UnityEngine;
using System.Security.Cryptography;

internal interface ISingletonMonoBehaviour
{
	bool isSingletonObject{get;}
}
