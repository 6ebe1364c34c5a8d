/*
 * Nine languages, with English fixed at 0 and the rest following in order.
 */
using UnityEngine;

public enum Language
{
	English = 0,
	Japanese,
	Korean,
	Chinese,
	French,
	German,
	Italian,
	Spanish,
	Russian
}
