/*
 * Generic delegate converting one In value into an Out value.
 */
using UnityEngine;

public delegate Out CustomTypeConverter<Out,In>(In value) ;
