/*
 * Callback reporting whether a purchase succeeded, as one bool.
 */
using UnityEngine;

public delegate void PurchaseResult(bool success);
