/*
 * A modal form for choosing an image object's file, with a preview and a DPI used when the file is
 * a PDF. The constructor reads the filter, default path and DPI from the XML at outputPath and
 * clamps the DPI to the spinner's range. Editing the path refreshes the preview through
 * ImageCodec.Decode. After OK, the caller invokes WriteResult, which renders a PDF's first page if
 * needed and writes the chosen path, DPI and image path to another XML file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Itipro8
{
    /// <summary>
    /// 画像オブジェクトの画像ファイルを、プレビューと解像度（PDF用）とともに選ぶ画面。
    /// 設定は outputImage.XML（Filter, DefaultPath, DPI）から読み、結果は inputImage.XML に書く。
    /// </summary>
    internal class ItiImagePickDialog : Form
    {
        internal TextBox txtPath = new TextBox { Left = 10, Top = 10, Width = 300 };
        /// <summary>
        /// Allowed range is 36 to 1200 DPI. The same limits clamp the value read from the settings
        /// file.
        /// </summary>
        internal NumericUpDown numDpi = new NumericUpDown { Left = 60, Top = 40, Minimum = 36, Maximum = 1200 };
        /// <summary>
        /// Zoom mode scales the preview to fit the box while keeping its aspect ratio.
        /// </summary>
        private PictureBox picPreview = new PictureBox { Left = 10, Top = 70, Width = 380, Height = 260, SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
        private string m_strFilter;

        public ItiImagePickDialog(string outputPath)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(outputPath);
            // A trailing '|' would leave an unpaired part, which OpenFileDialog's Filter does not
            // accept.
            m_strFilter = xml.SelectSingleNode("/SampleTest/Filter").InnerText.TrimEnd('|');
            txtPath.Text = xml.SelectSingleNode("/SampleTest/DefaultPath").InnerText;
            // Clamps the stored DPI into the spinner's range, because setting Value outside it
            // throws. For example, "2400" becomes 1200 and "20" becomes 36.
            numDpi.Value = Math.Max(numDpi.Minimum, Math.Min(numDpi.Maximum, Convert.ToDecimal(xml.SelectSingleNode("/SampleTest/DPI").InnerText)));

            Button browse = new Button { Text = "参照...", Left = 315, Top = 8, Width = 75 };
            Button ok = new Button { Text = "OK", Left = 230, Top = 340, DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "キャンセル", Left = 315, Top = 340, DialogResult = DialogResult.Cancel };
            browse.Click += Browse_Click;
            // Every edit of the path, including typing each character and choosing through Browse,
            // reloads the preview.
            txtPath.TextChanged += delegate { ShowPreview(); };
            Controls.AddRange(new Control[] { txtPath, browse, new Label { Text = "DPI", Left = 10, Top = 42, Width = 45 }, numDpi, picPreview, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            Text = "画像ファイルを開く";
            ClientSize = new Size(400, 375);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // Shows the preview for the default path as soon as the form is built.
            ShowPreview();
        }

        private void Browse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = m_strFilter;
                // The ?? turns a null directory name into an empty string, which Directory.Exists
                // reports as missing. The file dialog then keeps its own starting folder.
                if (Directory.Exists(Path.GetDirectoryName(txtPath.Text) ?? ""))
                    dlg.InitialDirectory = Path.GetDirectoryName(txtPath.Text);
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txtPath.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// 画像ファイルならプレビューに表示する
        /// </summary>
        private void ShowPreview()
        {
            Image old = picPreview.Image;
            // PDFs are never previewed, so editing a PDF path does not start pdftoppm. Decode
            // returns null for unreadable files, so a half-typed path just blanks the preview.
            picPreview.Image = File.Exists(txtPath.Text) && !txtPath.Text.ToLower().EndsWith(".pdf") ? Extension.ImageCodec.Decode(txtPath.Text) : null;
            // The old bitmap is disposed only after it has been replaced, so the PictureBox never
            // holds a disposed image.
            if (old != null)
                old.Dispose();
        }

        /// <summary>
        /// 選んだファイル、DPI、読み込む画像（PDFは1ページ目を描画した画像）を書く
        /// </summary>
        public void WriteResult(string inputPath)
        {
            string imagePath = txtPath.Text;
            // For a PDF, ImagePath becomes the rendered PNG in the work folder while FilePath
            // keeps the PDF. Rendering happens before the XML is opened, so a failed render throws
            // before inputPath is written.
            if (imagePath.ToLower().EndsWith(".pdf"))
                imagePath = Extension.ImageCodec.RenderPdfPage(imagePath, (int)numDpi.Value);
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter writer = XmlWriter.Create(inputPath, settings))
            {
                writer.WriteStartElement("SampleTest");
                writer.WriteElementString("FilePath", txtPath.Text);
                writer.WriteElementString("Dpi", ((int)numDpi.Value).ToString());
                // Always 1, because only the first page is ever rendered.
                writer.WriteElementString("ImageCount", "1");
                writer.WriteElementString("ImagePath", imagePath);
                writer.WriteEndElement();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The form owns the last preview bitmap, so it releases it here.
            if (disposing && picPreview.Image != null)
                picPreview.Image.Dispose();
            base.Dispose(disposing);
        }
    }
}
