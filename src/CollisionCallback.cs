/*
 * Two delegates over a pair of bodies: a notification and a bool-returning check.
 */
using UnityEngine;

public delegate void CollisionCallback(CollisionBody other, CollisionBody self);

public delegate bool CollisionChecker(CollisionBody other, CollisionBody self);
