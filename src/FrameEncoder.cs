using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
namespace BionicRemote.Shared;
/// <summary>
/// The first frame after construction or Reset, and a frame whose size differs from the last one, is
/// one full JPEG. Later frames are compared with the last one in 64 px tiles; each changed tile is a
/// patch: X, Y, Width, Height and JPEG length as little-endian Int32, then the tile's JPEG. Reset
/// forgets the last frame, not the sequence count.
/// </summary>
public sealed class FrameEncoder
{
    public const int TileSize=64;
    // A copy of the pixels is kept, not the Bitmap, since the caller draws into the same Bitmap each time.
    private int[]? _last; private Size _lastSize; private int _sequence;

    public void Reset()=>_last=null;

    public EncodedFrame Encode(Bitmap frame,int stream,int quality)
    {
        var pixels=Pixels(frame); var previous=_last; var size=frame.Size; var full=previous is null||size!=_lastSize; _last=pixels; _lastSize=size;
        if(full) return new(Jpeg(frame,quality),++_sequence,stream,true,0);
        using var ms=new MemoryStream(); using var writer=new BinaryWriter(ms); var patches=0;
        for(var y=0;y<size.Height;y+=TileSize) for(var x=0;x<size.Width;x+=TileSize)
        {
            var tile=new Rectangle(x,y,Math.Min(TileSize,size.Width-x),Math.Min(TileSize,size.Height-y));
            if(!Changed(previous!,pixels,size.Width,tile)) continue;
            using var part=frame.Clone(tile,PixelFormat.Format32bppArgb); var jpeg=Jpeg(part,quality);
            writer.Write(tile.X);writer.Write(tile.Y);writer.Write(tile.Width);writer.Write(tile.Height);writer.Write(jpeg.Length);writer.Write(jpeg); patches++;
        }
        return new(ms.ToArray(),++_sequence,stream,false,patches);
    }

    private static int[] Pixels(Bitmap frame)
    {
        var data=frame.LockBits(new Rectangle(Point.Empty,frame.Size),ImageLockMode.ReadOnly,PixelFormat.Format32bppArgb);
        try { var pixels=new int[frame.Width*frame.Height]; Marshal.Copy(data.Scan0,pixels,0,pixels.Length); return pixels; } finally { frame.UnlockBits(data); }
    }
    private static bool Changed(int[] a,int[] b,int width,Rectangle tile){for(var y=tile.Top;y<tile.Bottom;y++) if(!a.AsSpan(y*width+tile.X,tile.Width).SequenceEqual(b.AsSpan(y*width+tile.X,tile.Width))) return true; return false;}
    private static byte[] Jpeg(Image image,int quality)
    {
        using var ms=new MemoryStream();
        var codec=ImageCodecInfo.GetImageEncoders().First(c=>c.FormatID==ImageFormat.Jpeg.Guid);
        using var parameters=new EncoderParameters(1); parameters.Param[0]=new EncoderParameter(Encoder.Quality,(long)quality); image.Save(ms,codec,parameters); return ms.ToArray();
    }
}
