namespace BionicRemote.Shared;
/// <summary>
/// Patches counts the partial regions in a frame, and Full marks a complete image.
/// </summary>
public sealed record FrameHeader(int Stream,int Sequence,int Width,int Height,int Patches,bool Full);
public sealed record EncodedFrame(byte[] Bytes,int Sequence,int Stream,bool Full,int Patches);
