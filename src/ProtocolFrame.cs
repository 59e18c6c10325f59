namespace BionicRemote.Shared;
/// <summary>
/// Patches counts the partial regions in a frame, and Full marks a complete image.
/// </summary>
public sealed record FrameHeader(int Stream,int Sequence,int Width,int Height,int Patches,bool Full);
public sealed record EncodedFrame(byte[] Bytes,int Sequence,int Stream,bool Full,int Patches);
/// <summary>
/// The defaults are the values DesktopCapture.Capture uses: longer side capped at 1600 px, JPEG quality 55.
/// </summary>
public sealed record StreamSettings { public int MaxDimension { get; init; } = 1600; public int JpegQuality { get; init; } = 55; }
