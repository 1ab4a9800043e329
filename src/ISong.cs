using System;

namespace GoGearManager
{
    /// <summary>
    /// A song on the computer (Song) or on the player (KeySong), as the list rows and the
    /// player driver read it.
    /// </summary>
    interface ISong
    {
        string FileName { get; }
        string Title { get; }
        string Artist { get; }
        string Album { get; }
        string Genre { get; }
        ValueType TrackNumber { get; }
        ValueType Year { get; }
        int duration { get; }
        int BitRate { get; }
        int SamplingRate { get; }
        long FileSize { get; }
        string FileFormat { get; }
    }
}
