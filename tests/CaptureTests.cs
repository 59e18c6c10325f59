/*
 * Checks two things: the size cap on single screenshots, and the stream's full-frame-then-tiles
 * behaviour. For the stream, a draw delegate stands in for the screen, so each frame's content is
 * known exactly.
 */
using System.Drawing;
namespace BionicRemote.Shared.Tests;
public class CaptureTests
{
    // Needs a 3200x1800 screen, as the README's test command starts Xvfb.
    [Fact]
    public void ScreenshotIsCappedAndNeverEnlarged()
    {
        // 3200x1800 halves to 1600x900, which shows the output is capped.
        using(var image=Image.FromStream(new MemoryStream(DesktopCapture.Capture(new Rectangle(0,0,3200,1800))))) Assert.Equal(new Size(1600,900),image.Size);
        // A 300x20 area stays at its own size.
        using(var image=Image.FromStream(new MemoryStream(DesktopCapture.Capture(new Rectangle(10,10,300,20))))) Assert.Equal(new Size(300,20),image.Size);
        // A zero-width area throws.
        Assert.Throws<InvalidOperationException>(()=>DesktopCapture.Capture(new Rectangle(0,0,0,10)));
    }

    [Fact]
    public void StreamSendsFullFrameThenChangedTilesOnly()
    {
        var bounds=new Rectangle(0,0,200,100); var changed=Rectangle.Empty;
        // Each capture clears to navy and then draws the white square, if one is set, so only the
        // square's position changes the pixels.
        using var source=new DesktopFrameSource(()=>bounds,(graphics,area)=>{graphics.Clear(Color.Navy); if(!changed.IsEmpty) graphics.FillRectangle(Brushes.White,changed);});
        // The stream number is passed through into every frame.
        var settings=new StreamSettings(); var first=source.Capture(settings,3);
        Assert.True(first.Full); Assert.Equal((1,3,0),(first.Sequence,first.Stream,first.Patches)); Assert.Equal(new Size(200,100),Image.FromStream(new MemoryStream(first.Bytes)).Size);
        // An identical frame is still numbered (2) but carries no patches and no bytes.
        var idle=source.Capture(settings,3); Assert.False(idle.Full); Assert.Equal((2,0),(idle.Sequence,idle.Patches)); Assert.Empty(idle.Bytes);
        // The square at (130,70) lies in the tile starting at (128,64). That tile is clipped at
        // the bottom edge to 100-64=36 rows.
        changed=new Rectangle(130,70,5,5); var patch=source.Capture(settings,3); Assert.Equal(1,patch.Patches);
        var reader=new BinaryReader(new MemoryStream(patch.Bytes));
        Assert.Equal((128,64,64,36),(reader.ReadInt32(),reader.ReadInt32(),reader.ReadInt32(),reader.ReadInt32()));
        // The stream must end exactly after the one patch record.
        var length=reader.ReadInt32(); Assert.Equal(new Size(64,36),Image.FromStream(new MemoryStream(reader.ReadBytes(length))).Size); Assert.Equal(patch.Bytes.Length,reader.BaseStream.Position);
        // The square spans four tiles, and the tile it left changes back.
        changed=new Rectangle(60,60,10,10); Assert.Equal(5,source.Capture(settings,3).Patches);
        // Reset forces a full frame but keeps counting: four captures came before, so this is
        // number 5.
        source.Reset(); var reset=source.Capture(settings,3); Assert.True(reset.Full); Assert.Equal(5,reset.Sequence);
        // A new size forces a full frame, and 3200x1600 is capped to 1600x800.
        bounds=new Rectangle(0,0,3200,1600); var resized=source.Capture(settings,3); Assert.True(resized.Full); Assert.Equal(new Size(1600,800),Image.FromStream(new MemoryStream(resized.Bytes)).Size);
        // The next unchanged frame at the new size carries no patches.
        Assert.Equal(0,source.Capture(settings,3).Patches);
    }
}
