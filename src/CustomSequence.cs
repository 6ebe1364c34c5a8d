/*
 * Parameterless delegate returning an IEnumerator, usable as a Unity coroutine body.
 */
using UnityEngine;
using System.Collections;

public delegate IEnumerator CustomSequence();
