/*
 * Grabs the screen and turns it into JPEG-sized data. DesktopCapture.Capture is one-shot: it
 * copies the region, shrinks the longer side to at most 1600 px, encodes at quality 55 and rejects
 * results over 4 MiB. DesktopFrameSource keeps its bitmaps and Graphics between calls and rebuilds
 * them only when the bounds or the scaled size change. It passes the scaled bitmap to its
 * FrameEncoder and resets that encoder whenever the surfaces are rebuilt.
 */
using System.Drawing;
using System.Drawing.Imaging;
namespace BionicRemote.Shared;
public static class DesktopCapture
{
    public static byte[] Capture(Rectangle bounds)
    {
        if (bounds.Width < 1 || bounds.Height < 1) throw new InvalidOperationException(L.T("Kein Bildschirm verfügbar."));
        using var original=new Bitmap(bounds.Width,bounds.Height,PixelFormat.Format24bppRgb);
        using(var g=Graphics.FromImage(original))g.CopyFromScreen(bounds.Location,Point.Empty,bounds.Size,CopyPixelOperation.SourceCopy);
        // For a 3840×2160 region the scale is 1600/3840 ≈ 0.417, giving 1600×900. Smaller regions
        // keep scale 1.
        var scale=Math.Min(1,1600.0/Math.Max(bounds.Width,bounds.Height));
        using var scaled=new Bitmap(Math.Max(1,(int)(bounds.Width*scale)),Math.Max(1,(int)(bounds.Height*scale)));
        using(var g=Graphics.FromImage(scaled))g.DrawImage(original,new Rectangle(Point.Empty,scaled.Size));
        using var ms=new MemoryStream();
        // First throws if no JPEG encoder is installed.
        var codec=ImageCodecInfo.GetImageEncoders().First(c=>c.FormatID==ImageFormat.Jpeg.Guid);
        using var parameters=new EncoderParameters(1); parameters.Param[0]=new EncoderParameter(Encoder.Quality,55L); scaled.Save(ms,codec,parameters);
        if(ms.Length>4*1024*1024)throw new InvalidOperationException(L.T("Bildschirmbild ist zu groß.")); return ms.ToArray();
    }
}
public sealed class DesktopFrameSource(Func<Rectangle> bounds, Action<Graphics, Rectangle>? copyScreen = null) : IDisposable
{
    private readonly Func<Rectangle> _bounds=bounds;
    /// <summary>
    /// The default copies the screen area at the rectangle's location into the bitmap's top-left
    /// corner, and tests can replace it.
    /// </summary>
    private readonly Action<Graphics,Rectangle> _copyScreen=copyScreen??((graphics,rectangle)=>graphics.CopyFromScreen(rectangle.Location,Point.Empty,rectangle.Size,CopyPixelOperation.SourceCopy));
    private readonly FrameEncoder _encoder=new();
    private Bitmap? _original; private Bitmap? _scaled; private Graphics? _screenGraphics; private Graphics? _scaleGraphics; private Rectangle _lastBounds;

    public void Reset()=>_encoder.Reset();

    public EncodedFrame Capture(StreamSettings settings,int stream)
    {
        var bounds=_bounds();
        if(bounds.Width<1||bounds.Height<1) throw new InvalidOperationException(L.T("Kein Bildschirm verfügbar."));
        // For example, 2560×1440 with MaxDimension 1280 scales by 0.5 to 1280×720. Math.Max keeps
        // each side at least 1 px.
        var scale=Math.Min(1.0,(double)settings.MaxDimension/Math.Max(bounds.Width,bounds.Height));
        var scaledSize=new Size(Math.Max(1,(int)(bounds.Width*scale)),Math.Max(1,(int)(bounds.Height*scale)));
        // Surfaces are rebuilt on the first call, when the region moves or resizes, or when new
        // settings change the scaled size.
        if(_original is null||bounds!=_lastBounds||_scaled?.Size!=scaledSize)
        {
            DisposeSurfaces();
            _original=new(bounds.Width,bounds.Height,PixelFormat.Format32bppRgb); _screenGraphics=Graphics.FromImage(_original);
            _scaled=new(scaledSize.Width,scaledSize.Height,PixelFormat.Format32bppRgb); _scaleGraphics=Graphics.FromImage(_scaled);
            // SourceCopy overwrites the reused bitmap's pixels instead of blending over the
            // previous frame.
            _scaleGraphics.CompositingMode=System.Drawing.Drawing2D.CompositingMode.SourceCopy;
            _scaleGraphics.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.Bilinear; _lastBounds=bounds; _encoder.Reset();
        }
        _copyScreen(_screenGraphics!,bounds);
        _scaleGraphics!.DrawImage(_original,new Rectangle(Point.Empty,scaledSize));
        return _encoder.Encode(_scaled,stream,settings.JpegQuality);
    }

    /// <summary>
    /// Each Graphics is disposed before its bitmap. The fields are nulled so the next Capture
    /// rebuilds the surfaces.
    /// </summary>
    private void DisposeSurfaces() {_scaleGraphics?.Dispose();_screenGraphics?.Dispose();_scaled?.Dispose();_original?.Dispose();_scaleGraphics=_screenGraphics=null;_scaled=_original=null;}
    public void Dispose(){DisposeSurfaces();_encoder.Reset();}
}
