/*
 * Captures a screen rectangle by running the macOS screencapture tool into a uniquely named
 * temporary PNG, decoding it with SkiaSharp and then deleting the file.
 */
using System.Diagnostics;
using SkiaSharp;

namespace App.Input;

public static class ScreenCapture
{
    // rect를 받아서 해당 영역 캡처
    public static SKBitmap CaptureRegion(SKRect rect)
    {
        return CaptureScreenArea(rect);
    }

    private static SKBitmap CaptureScreenArea(SKRect rect)
    {
        string filePath = Path.GetTempPath();
        string fileFullPath = Path.Combine(filePath, $"capture_{Guid.NewGuid()}.png");

        var file = new FileInfo(fileFullPath);

        // Invariant formatting keeps '.' as the decimal separator in the x,y,width,height
        // argument.
        string region = FormattableString.Invariant($"{rect.Left},{rect.Top},{rect.Width},{rect.Height}");

        using var process = Process.Start("screencapture", $"-x -R{region} \"{file.FullName}\"");
        process.WaitForExit();

        var bitmap = SKBitmap.Decode(file.FullName);
        file.Delete();

        return bitmap ?? throw new IOException("Bitmap is null");
    }
}
