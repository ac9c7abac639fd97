using System;
using System.IO;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Runtime.Remoting.Messaging;

using CSharpUtils.Logger;

namespace CSharpUtils.ClipboardUtils
{
    /// <summary>
    /// Provides functions to interact with the Windows clipboard.
    /// </summary>
    public static class ClipboardService
    {
        /// <summary>
        /// Copies text to the clipboard.
        /// </summary>
        /// <param name="Text">Text to copy.</param>
        /// <returns>True if the text was copied to clipboard.</returns>
        public static bool CopyTextToClipboard(string Text)
        {
            try
            {
                // Any failure, such as a null Text or a clipboard held by another process, is
                // logged and returns false.
                Clipboard.SetDataObject(Text);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies an image to the clipboard.
        /// </summary>
        /// <param name="Image">Image to copy.</param>
        /// <returns>True if the image was copied to clipboard.</returns>
        public static bool CopyImageToClipboard(Bitmap Image)
        {
            try
            {
                BitmapSource bmp_src;
                // The image is decoded with OnLoad, so it stays valid after this stream is
                // disposed. A null Image throws and returns false.
                using (MemoryStream ms = new MemoryStream())
                {
                    // Save the Bitmap to the MemoryStream
                    Image.Save(ms, ImageFormat.Bmp);
                    // Save leaves the position at the end, so the decoder must start from 0.
                    ms.Position = 0;
                    // Generate BitmapSource from MemoryStream
                    bmp_src = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }

                Clipboard.SetImage(bmp_src);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Gets text if exists in clipboard.
        /// </summary>
        /// <returns>Text in Clipboard if exists. String.Empty if clipboard does not have text.</returns>
        public static string GetTextFromClipboard()
        {
            // Empty is returned both when there is no text and when reading fails.
            string Text = String.Empty;
            try
            {
                if (Clipboard.ContainsText())
                {
                    Text = Clipboard.GetText();
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message);
            }

            return Text;
        }
    }
}
