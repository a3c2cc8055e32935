/*
 * Turns image files into in-memory bitmaps that keep their resolution. Decode sends non-PDF paths
 * straight to Load. A PDF goes to RenderPdfPage, which runs the external pdftoppm tool to write
 * its first page as a PNG in the work folder. Load then reads that PNG, the PNG is deleted, and
 * the configured PDF DPI is stamped on the result. Load copies the file's bytes into memory and
 * builds a separate Bitmap, so no file stays open. Any exception inside Decode is written to the
 * log and turns into a null result.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace Itipro8.Extension
{
    /// <summary>
    /// 画像ファイルの読み込み
    /// </summary>
    internal static class ImageCodec
    {
        /// <summary>
        /// 読み込める画像ファイルのフィルタ
        /// </summary>
        public static string DecodeFilterString
        {
            get
            {
                // The filter is a series of "label|patterns" pairs. The first pair combines every
                // supported extension and the last pair matches any file.
                return "すべての画像ﾌｧｲﾙ(*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.pdf;)|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.pdf;"
                    + "|BMP Files(*.bmp)|*.bmp|GIF Files(*.gif)|*.gif|JPG Files(*.jpg)|*.jpg|JPEG Files(*.jpeg)|*.jpeg|PNG Files(*.png)|*.png"
                    + "|TIF Files(*.tif)|*.tif|TIFF Files(*.tiff)|*.tiff|PDF Files(*.pdf)|*.pdf|すべてのﾌｧｲﾙ (*.*)|*.*";
            }
        }

        /// <summary>
        /// ファイルを画像にする（解像度を保つ）。PDFは1ページ目を PDFFileDPI で描画する。読めない場合は null。
        /// </summary>
        public static Bitmap Decode(string path)
        {
            try
            {
                // ToLower makes the test case-insensitive, so "Scan.PDF" also takes the PDF path.
                if (!path.ToLower().EndsWith(".pdf"))
                    return Load(path);
                string pagePath = RenderPdfPage(path, ItiRegistry.AutoValue.PDFFileDPI);
                Bitmap page = Load(pagePath);
                // The temporary PNG can be deleted here because Load has already copied its
                // contents into a separate bitmap.
                File.Delete(pagePath);
                // Overwrites whatever resolution the PNG carries with the DPI it was rendered at,
                // so pixel size and DPI agree.
                page.SetResolution(ItiRegistry.AutoValue.PDFFileDPI, ItiRegistry.AutoValue.PDFFileDPI);
                return page;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. Callers see just the null result.
                ItiApp.WriteEVNETECLogFile(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// ファイルを閉じたまま使える画像として読む（解像度を保つ）
        /// </summary>
        private static Bitmap Load(string path)
        {
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
            using (Bitmap file = new Bitmap(ms))
            {
                // Copying into a new Bitmap detaches the image from the stream and the source
                // bitmap, which are disposed when the using blocks end. The copy does not carry
                // the source DPI, so it is set on the next line.
                Bitmap image = new Bitmap(file);
                image.SetResolution(file.HorizontalResolution, file.VerticalResolution);
                return image;
            }
        }

        /// <summary>
        /// PDFの1ページ目を pdftoppm で dpi の PNG にし、そのパスを返す
        /// </summary>
        public static string RenderPdfPage(string pdfPath, int dpi)
        {
            // WorkPath ends with a separator, so this is a file name prefix in the work folder.
            // The hyphen-free GUID ("N" format) keeps separate renders from overwriting each
            // other.
            string outBase = ItiApp.WorkPath + "pdfpage" + Guid.NewGuid().ToString("N");
            // -f 1 -l 1 limits output to page one, -r sets the DPI, and -singlefile makes pdftoppm
            // write exactly outBase + ".png" with no page-number suffix. Both paths are quoted so
            // spaces survive.
            ProcessStartInfo info = new ProcessStartInfo("pdftoppm", string.Format("-png -r {0} -f 1 -l 1 -singlefile \"{1}\" \"{2}\"", dpi, pdfPath, outBase));
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
                process.WaitForExit();
            // The exit code is not read. Success is decided only by whether the expected PNG
            // exists.
            if (!File.Exists(outBase + ".png"))
                throw new InvalidDataException(pdfPath);
            return outBase + ".png";
        }
    }
}
