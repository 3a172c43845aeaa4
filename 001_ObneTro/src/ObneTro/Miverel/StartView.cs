/*
 * Serializable set of starting views, including a DEFAULT member.
 */
using System;

namespace ObneTro.Miverel
{
	[System.Serializable]
	public enum StartView
    {
        POPULAR,
        NEARBY,
        THEMES,
        SEARCH,
        DEFAULT,
		EVENT,
		BROWSER,
		SCAN,
		HELP
    }
}
