/*
 * Loads the first frame of the named image fully into memory, then saves it once with each of six
 * WPF encoders, reads each output back and checks that its pixel width and height are unchanged.
 * Each encode runs in its own logger text group and gives its own status. Perform folds these
 * statuses with Util.AggregateStatus, so the worst one is returned. testLogger must be set before
 * Perform runs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;

namespace Microsoft.Tools.WICGrinder
{
    [Description("Tests Managed Encoder by re-encoding 'Filename' with each encoder.")]
    public class ManagedBitmapEncoderTests : TestAction
    {
        /// <summary>
        /// Stays null until the script's Filename attribute is bound.
        /// </summary>
        private String _Filename;

        //--------------------------
        // Parameter Declaration
        //--------------------------
        public ManagedBitmapEncoderTests()
        {
            _Filename = null;
        }

        /// <summary>
        /// Mandatory, so ScriptObjectFactory rejects an element that has no Filename attribute
        /// instead of creating the action.
        /// </summary>
        [Param(Mandatory = true)]
        [Description("The filename of the image to load.")]
        public String Filename
        {
            get { return _Filename; }
            set { _Filename = value; }
        }

        /// <summary>
        /// Decodes the first frame of a file fully, so the file is closed on return.
        /// </summary>
        private static BitmapFrame LoadFirstFrame(string filename)
        {
            using (FileStream fileIn = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                // BitmapCacheOption.OnLoad decodes every pixel before the using block disposes the
                // stream; a lazy cache option would leave the frame reading from a closed file.
                return BitmapDecoder.Create(fileIn, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
            }
        }

        /// <summary>
        /// Saves the source frame with one encoder to Filename plus the extension, reads it back
        /// and compares the pixel sizes. An encoder that throws gives Incomplete.
        /// </summary>
        private TestStatus Encode(BitmapFrame source, BitmapEncoder encoder, string extension)
        {
            // The group is named after the encoder type, for example "PngBitmapEncoder", and the
            // lines logged inside it are indented two more spaces.
            testLogger.BeginTextGroup(encoder.GetType().Name);
            TestStatus status;
            try
            {
                // The path is relative, so the file goes to the current directory: for Filename
                // "C:\img\photo.jpg" and ".png" it is "photo.jpg.png".
                string outName = Path.GetFileName(Filename) + extension;
                // Each call gets a new encoder, so the saved file holds this one frame.
                encoder.Frames.Add(source);
                // FileMode.Create overwrites output left by an earlier run.
                using (FileStream fileOut = new FileStream(outName, FileMode.Create))
                {
                    encoder.Save(fileOut);
                }

                BitmapFrame result = LoadFirstFrame(outName);

                // Only the dimensions are compared, not the pixel values.
                if (result.PixelWidth == source.PixelWidth && result.PixelHeight == source.PixelHeight)
                {
                    testLogger.WriteLine("Saved and read back '" + outName + "'", MessageType.Information);
                    status = TestStatus.Finished_Pass;
                }
                else
                {
                    testLogger.WriteLine(String.Format("Size changed from {0}x{1} to {2}x{3} in '{4}'",
                        source.PixelWidth, source.PixelHeight, result.PixelWidth, result.PixelHeight, outName), MessageType.Error);
                    status = TestStatus.Finished_Fail;
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a format the encoder cannot take or an I/O failure,
                // becomes Incomplete. Incomplete ranks below Finished_Fail, so a size mismatch
                // from another encoder still decides the overall result.
                testLogger.WriteLine("Encoder failed: " + e.Message, MessageType.Warning);
                status = TestStatus.Incomplete;
            }
            // This line is reached on both paths because the catch block does not rethrow, so the
            // logger's depth stays balanced.
            testLogger.EndTextGroup();
            return status;
        }

        /// <summary>
        /// Re-encodes the first frame of Filename with each encoder. A missing file gives
        /// Finished_Inconclusive, as in the decoder test.
        /// </summary>
        public override TestStatus Perform()
        {
            BitmapFrame source;
            try
            {
                // The one decoded frame is reused as the source for all six encodes.
                source = LoadFirstFrame(Filename);
            }
            catch (FileNotFoundException)
            {
                // Only a missing file is handled here; any other load exception reaches the
                // caller.
                testLogger.WriteLine("File not found: '" + Filename + "'", MessageType.Error);
                return TestStatus.Finished_Inconclusive;
            }

            // The default value is Finished_Pass, the best status, so the first result replaces
            // it. For example, Pass, Incomplete, then Pass gives Incomplete, and one Finished_Fail
            // anywhere gives Finished_Fail.
            TestStatus allStatus = default(TestStatus);
            allStatus = Util.AggregateStatus(Encode(source, new BmpBitmapEncoder(), ".bmp"), allStatus);
            allStatus = Util.AggregateStatus(Encode(source, new GifBitmapEncoder(), ".gif"), allStatus);
            allStatus = Util.AggregateStatus(Encode(source, new JpegBitmapEncoder(), ".jpg"), allStatus);
            allStatus = Util.AggregateStatus(Encode(source, new PngBitmapEncoder(), ".png"), allStatus);
            allStatus = Util.AggregateStatus(Encode(source, new TiffBitmapEncoder(), ".tif"), allStatus);
            allStatus = Util.AggregateStatus(Encode(source, new WmpBitmapEncoder(), ".wdp"), allStatus);
            return allStatus;
        }
    }
}
