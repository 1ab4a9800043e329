using System;

namespace GoGearManager
{
	/// <summary>
	/// What a tag reader gives of one tag; an absent field is null (0 for Version).
	/// </summary>
	interface ID3Tag
	{
		short Version { get; }
		ValueType TrackNumber { get; }
		string Artist { get; }
		string Title { get; }
		string Album { get; }
		string Genre { get; }
		ValueType Year { get; }
		string Comment { get; }
	}
}
