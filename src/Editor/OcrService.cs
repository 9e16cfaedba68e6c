/*
 * Runs the local Windows OCR engine on a WPF bitmap. It either returns the recognized text, or
 * returns padded pixel rectangles around each recognized line that RedactionService.IsSensitive
 * accepts. Both public methods first call PrepareAsync, which creates an engine and converts the
 * image into a WinRT SoftwareBitmap. No state is kept between calls, so every call builds a fresh
 * engine and bitmap. If no engine can be created, the call fails with InvalidOperationException
 * before any recognition runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Windows.Media.Ocr;
using Windows.Graphics.Imaging;

namespace Schnapp.Editor;

/// <summary>Erkennt Text in Bildern für <see cref="RedactionService"/>.
/// Nutzt die Windows 10/11 OCR-API (lokal, offline).</summary>
internal static class OcrService
{
    public static async Task<string> RecognizeTextAsync(BitmapSource image)
    {
        var (engine, bitmap) = await PrepareAsync(image);
        var result = await engine.RecognizeAsync(bitmap);
        return result.Text;
    }

    public static async Task<List<Int32Rect>> FindSensitiveRegionsAsync(BitmapSource image)
    {
        var (engine, bitmap) = await PrepareAsync(image);
        var result = await engine.RecognizeAsync(bitmap);

        var regions = new List<Int32Rect>();
        foreach (var line in result.Lines)
        {
            // Lines with no words are skipped, because their min/max values would stay at the
            // double.MaxValue/MinValue seeds.
            if (!RedactionService.IsSensitive(line.Text) || line.Words.Count == 0) continue;
            // The line's box is the union of its word boxes: the smallest left and top edges, and
            // the largest right and bottom edges.
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var w in line.Words)
            {
                minX = Math.Min(minX, w.BoundingRect.X);
                minY = Math.Min(minY, w.BoundingRect.Y);
                maxX = Math.Max(maxX, w.BoundingRect.X + w.BoundingRect.Width);
                maxY = Math.Max(maxY, w.BoundingRect.Y + w.BoundingRect.Height);
            }
            // The box grows by 4 px on each side, and its coordinates are truncated to int.
            // Example: words spanning x 10.7 to 50.2 give X = 10 - 4 = 6 and Width = (int)39.5 + 8
            // = 47. X and Y are clamped to at least 0, and width and height to at least 1.
            regions.Add(new Int32Rect(
                Math.Max(0, (int)minX - 4),
                Math.Max(0, (int)minY - 4),
                Math.Max(1, (int)(maxX - minX) + 8),
                Math.Max(1, (int)(maxY - minY) + 8)));
        }
        return regions;
    }

    private static async Task<(OcrEngine engine, SoftwareBitmap bitmap)> PrepareAsync(BitmapSource image)
    {
        var engine = CreateEngine() ?? throw new InvalidOperationException(
            "Keine Texterkennungs-Sprache installiert (Windows-Einstellungen → Zeit und Sprache → Sprache → Sprachpaket mit OCR-Komponente hinzufügen).");
        var bitmap = await ToSoftwareBitmapAsync(image);
        return (engine, bitmap);
    }

    /// <summary>
    /// Prefers the first installed recognizer whose tag starts with "de", compared
    /// case-insensitively, and otherwise falls back to the user profile languages. A null result
    /// makes PrepareAsync throw.
    /// </summary>
    private static OcrEngine? CreateEngine()
    {
        var lang = OcrEngine.AvailableRecognizerLanguages
                          .FirstOrDefault(l => l.LanguageTag.StartsWith("de", StringComparison.OrdinalIgnoreCase));
        if (lang is not null)
            return OcrEngine.TryCreateFromLanguage(lang);
        return OcrEngine.TryCreateFromUserProfileLanguages();
    }

    /// <summary>
    /// Converts in three steps: encode the WPF image as PNG bytes, copy the bytes into a WinRT
    /// in-memory stream, then decode that stream with the WinRT BitmapDecoder.
    /// </summary>
    private static async Task<SoftwareBitmap> ToSoftwareBitmapAsync(BitmapSource image)
    {
        using var ms = new System.IO.MemoryStream();
        var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(image));
        encoder.Save(ms);

        var bytes = ms.ToArray();
        using var random = new Windows.Storage.Streams.InMemoryRandomAccessStream();
        using (var output = random.GetOutputStreamAt(0))
        {
            var writer = new Windows.Storage.Streams.DataWriter(output);
            writer.WriteBytes(bytes);
            await writer.StoreAsync();
            await output.FlushAsync();
            // Detaching keeps the stream from being tied to the writer, so it stays under the
            // using blocks' control.
            writer.DetachStream();
        }

        // The write left the position at the end, so the stream is rewound for the decoder to read
        // from byte 0.
        random.Seek(0);
        var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(random);
        using var software = await decoder.GetSoftwareBitmapAsync();
        // The result is a Bgra8, premultiplied-alpha copy, so the decoded bitmap can be disposed
        // when the method returns.
        return SoftwareBitmap.Convert(software, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
    }
}
