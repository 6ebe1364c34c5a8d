/*
 * Game event handler taking sender object, event type and string payload.
 */
using UnityEngine;
using System;

public delegate void GameEventCallback(UnityEngine.Object sender, GameEventType type, string data);
