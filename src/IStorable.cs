/*
 * Internal interface requiring a Clone method that returns object.
 */
using UnityEngine;

internal interface IStorable
{
	object Clone();
}
