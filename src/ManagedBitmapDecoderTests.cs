/*
 * Tests WPF image decoding by opening one image file and building a BitmapDecoder for each of nine
 * pairs of create and cache options. For each pair it logs global and per-frame metadata, CODEC
 * info, thumbnails, previews and color contexts, and when Render is on it opens a viewer window
 * per bitmap. The parameterless Perform runs the nine passes through PerformWrapper, which wraps
 * each in a log group, and folds their statuses with Util.AggregateStatus. Each pass opens its own
 * FileStream and reads the flag properties afresh, so the properties must be set before Perform is
 * called.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Microsoft.Tools.WICGrinder
{
    [Description("Tests Managed Decoder by loading 'Filename'.")]
    public class ManagedBitmapDecoderTests : TestAction
    {
        private bool _EnumerateMetadata;
        private bool _EnumerateCodecInfo;
        private String _Filename;
        private bool _Render;

        //--------------------------
        // Parameter Declaration
        //--------------------------
        public ManagedBitmapDecoderTests()
        {
            // Metadata, CODEC info and rendering default to on; Filename stays null until the
            // mandatory parameter is assigned.
            _Filename = null;
            _Render = true;
            _EnumerateMetadata = true;
            _EnumerateCodecInfo = true;
        }


        /// <summary>
        /// When false, both the global metadata group and every frame's metadata group are replaced
        /// by a skip message.
        /// </summary>
        [Param(Mandatory = false)]
        [Description("Enumerate through metadata?")]
        public bool EnumerateMetadata
        {
            get { return _EnumerateMetadata; }
            set { _EnumerateMetadata = value; }
        }

        /// <summary>
        /// Gates TestDecoderInfo, the one step in a pass whose result can change the status that
        /// pass returns.
        /// </summary>
        [Description("Enumerate through CODEC info?")]
        [Param(Mandatory = false)]
        public bool EnumerateCodecInfo
        {
            get { return _EnumerateCodecInfo; }
            set { _EnumerateCodecInfo = value; }
        }

        //--------------------------
        // Action Parameter Declaration
        //--------------------------

        [Param(Mandatory = true)]
        [Description("The filename of the image to load.")]
        public String Filename
        {
            // Read once at the start of each pass; a relative name resolves against the process's
            // current directory.
            get { return _Filename; }
            set { _Filename = value; }
        }

        /// <summary>
        /// Gates every DisplayBitmap call (global thumbnail, global preview, each frame and each
        /// frame thumbnail); the thumbnail and preview presence checks still log when this is
        /// false.
        /// </summary>
        [Param(Mandatory = true)]
        [Description("If true, we render the global thumbnail and preview.")]
        public bool Render
        {
            get { return _Render; }
            set { _Render = value; }
        }

        /// <summary>
        /// Runs one decode pass with a single create/cache option pair; optionsString only labels
        /// the log group and window titles. Returns Finished_Inconclusive when the file is missing
        /// and Incomplete when no decoder can be built, otherwise the CODEC info test's status
        /// (Finished_Pass when it is skipped).
        /// </summary>
        private TestStatus Perform(BitmapCreateOptions bitmapCreateOption, BitmapCacheOption bitmapCacheOption, string optionsString)
        {
            String filename = Filename;

            FileStream fileIn = null;
            try
            {
                fileIn = new FileStream(filename, FileMode.Open, FileAccess.Read);
            }
            catch (FileNotFoundException)
            {
                // Only FileNotFoundException becomes Finished_Inconclusive; any other exception
                // from opening the stream, such as DirectoryNotFoundException or
                // UnauthorizedAccessException, leaves this method.
                testLogger.WriteLine("File not found: '" + filename + "'", MessageType.Error);
                return TestStatus.Finished_Inconclusive;
            }
            
            BitmapDecoder bitDecoder;
            try
            {
                bitDecoder = BitmapDecoder.Create(fileIn, bitmapCreateOption, bitmapCacheOption);
            }
            catch (Exception)
            {
                // Any exception from Create, such as an unrecognised format, gives a warning and
                // Incomplete; the stream is closed here because nothing later in the method would
                // release it.
                testLogger.WriteLine("Could not instantiate decoder for file: '" + filename + "'", MessageType.Warning);
                fileIn.Close();
                return TestStatus.Incomplete;
            }

            // Apart from the early returns, only TestDecoderInfo can replace this, so thumbnail,
            // preview, color-context and metadata findings are logged but do not change the
            // result.
            TestStatus status = TestStatus.Finished_Pass;

            //Test 1.
            if (EnumerateMetadata)
            {
                testLogger.BeginTextGroup("Global metadata...");
                // PrintMetadata returns at once when the decoder has no global metadata block.
                PrintMetadata(bitDecoder.Metadata);
                testLogger.EndTextGroup();
            }
            else
            {
                testLogger.WriteLine("Skipping global metadata test...", MessageType.Information);
            }

            //Test 2. [BitmapDecoder info]
            if (EnumerateCodecInfo)
            {
                // Assigned rather than aggregated; status still holds Finished_Pass at this point,
                // so the CODEC info result becomes the pass's result.
                status = TestDecoderInfo(bitDecoder);
            }
            else
            {
                testLogger.WriteLine("Skpping CODEC info test...", MessageType.Information);
            }

            //Test 3.
            if(null != bitDecoder.Thumbnail)
            {
                testLogger.WriteLine("Global Thumbnail found.", MessageType.Information);
                if(Render)
                {
                    DisplayBitmap(bitDecoder.Thumbnail, "Global Thumbnail; " + optionsString + "; Filename='" + Filename + "'");
                }
            }
            else
            {
                testLogger.WriteLine("No global thumbnail found.", MessageType.Alert);
            }

            //Test 4.
            if (null != bitDecoder.Preview)
            {
                testLogger.WriteLine("Global Preview found.", MessageType.Information);
                if (Render)
                {
                    DisplayBitmap(bitDecoder.Preview, "Global Preview; " + optionsString + "; Filename='" + Filename + "'");
                }
            }
            else
            {
                testLogger.WriteLine("No global preview found.", MessageType.Alert);
            }

            //Test 5.
            if (null == bitDecoder.ColorContexts)
            {
                testLogger.WriteLine("No global color context found", MessageType.Alert);
            }
            else
            {
                // The count goes into the group title, so an empty but non-null collection still
                // produces a group with count = 0 and no entries.
                testLogger.BeginTextGroup("Global ColorContexts...(count = " + bitDecoder.ColorContexts.Count + ")");
                int colorContextNum = 0;
                foreach (ColorContext colorContext in bitDecoder.ColorContexts)
                {
                    testLogger.WriteLine("#" + colorContextNum + "= " + colorContext.ToString(), MessageType.Information);
                    colorContextNum++;
                }
                testLogger.EndTextGroup();
            }

            int frameNum = 0;
            // Frames are numbered from 0 in the decoder's order; the number labels both the log
            // group and the window titles. With Render on, a three-frame file whose frames each
            // carry a thumbnail opens six windows per pass, plus any global thumbnail and preview,
            // and nine passes repeat this.
            foreach (BitmapFrame bitFrame in bitDecoder.Frames)
            {
                testLogger.BeginTextGroup("Testing frame #" + frameNum);

                //Test 6. (Get all metadata for each frame.)
                if (EnumerateMetadata)
                {
                    testLogger.BeginTextGroup("Metadata...");

                    // The 'as' cast yields null when a frame's metadata is an ImageMetadata that
                    // is not a BitmapMetadata, and PrintMetadata then prints nothing.
                    BitmapMetadata bitmapMeta = bitFrame.Metadata as BitmapMetadata;
                    PrintMetadata(bitmapMeta);

                    testLogger.EndTextGroup();
                }
                else
                {
                    testLogger.WriteLine("Skipping metadata test...", MessageType.Information);
                }

                //Test 7. (Render image.)
                if (Render)
                {
                    DisplayBitmap(bitFrame, "Frame #" + frameNum + "; " + optionsString + "; Filename='" + Filename + "'");
                }

                //Test 8. (Test thumbnail is workable.)
                if (null == bitFrame.Thumbnail)
                {
                    testLogger.WriteLine("No thumbnail found", MessageType.Alert);
                }
                else
                {
                    if (Render)
                    {
                        DisplayBitmap(bitFrame.Thumbnail, "Thumbnail #" + frameNum + "; " + optionsString + "; Filename='" + Filename + "'");
                    }
                }

                frameNum++;
                testLogger.EndTextGroup();
            }

            // Closed only after the frame loop, since with cache options other than OnLoad the
            // frames may still read from this stream while they are enumerated and copied for
            // display.
            fileIn.Close();
            return status;
        }

        /// <summary>
        /// A wrapper for Perform that adds logging.
        /// </summary>
        private TestStatus PerformWrapper(BitmapCreateOptions bitmapCreateOption, BitmapCacheOption bitmapCacheOption)
        {
            // Combined flags print as a comma-separated list, so the last pair gives
            // "CreateOption=PreservePixelFormat, IgnoreColorProfile; CacheOption=None".
            string optionsString = "CreateOption=" + bitmapCreateOption.ToString() + "; CacheOption=" + bitmapCacheOption.ToString();
            testLogger.BeginTextGroup(optionsString);
            TestStatus status = Perform(bitmapCreateOption, bitmapCacheOption, optionsString);
            testLogger.EndTextGroup();
            return status;
        }

        public override TestStatus Perform()
        {
            // Starts from the enum's zero value; how each pass's status combines with it is
            // decided by Util.AggregateStatus.
            TestStatus allStatus = default(TestStatus);
            
            // Three create-option sets times three cache options, in this order; windows opened by
            // earlier passes stay open while later passes run.
            allStatus = Util.AggregateStatus(PerformWrapper(BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad), allStatus);
            allStatus = Util.AggregateStatus(PerformWrapper(BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.Default), allStatus);
            allStatus = Util.AggregateStatus(PerformWrapper(BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.None), allStatus);
            
            allStatus = Util.AggregateStatus(PerformWrapper(BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad), allStatus);
            allStatus = Util.AggregateStatus(PerformWrapper(BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default), allStatus);
            allStatus = Util.AggregateStatus(PerformWrapper(BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None), allStatus);
            
            allStatus = Util.AggregateStatus(PerformWrapper(BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad), allStatus);
            allStatus = Util.AggregateStatus(PerformWrapper(BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.Default), allStatus);
            allStatus = Util.AggregateStatus(PerformWrapper(BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.None), allStatus);
            return allStatus;
        }

        void PrintMetadata(BitmapMetadata meta)
        {
            // Reached with null from the global Metadata property or from the frame cast above.
            if (null == meta)
                return;

            // Enumerating a block yields its query strings; each value is either a nested block,
            // printed recursively inside its own log group, or a leaf printed on one line.
            foreach (string query in meta)
            {
                object val = meta.GetQuery(query);
                if (val is BitmapMetadata)
                {
                    testLogger.BeginTextGroup("Inner Metadata...");
                    PrintMetadata(val as BitmapMetadata);
                    testLogger.EndTextGroup();
                }
                else
                {
                    string location;
                    // The root block's Location is "/", so its queries print as they stand; a
                    // nested block prefixes its own location, so Location "/app1/ifd" with query
                    // "/exif" prints as "/app1/ifd/exif".
                    if ("/" != meta.Location)
                    {
                        
                        location = meta.Location + query;
                    }
                    else
                        location = query;

                    // Leaf values print through ToString, so an array value shows its type name
                    // rather than its elements.
                    testLogger.WriteLine(String.Format("{0} = {1}", location, val.ToString()), MessageType.Information);
                }
            }
        }

        /// <summary>
        /// Opens a separate, non-modal viewer window per bitmap; the call returns at once and does
        /// not wait for the window to close. The window shows a copy decoded now, since it renders
        /// after Perform has closed the file that a lazily decoded bitmap reads from.
        /// </summary>
        void DisplayBitmap(BitmapSource bitFrame, string name)
        {
            BitmapViewer bitViewer = new BitmapViewer();

            bitViewer.Image1.BeginInit();
            // PreservePixelFormat keeps the source's pixel format rather than converting it for
            // display.
            bitViewer.Image1.Source = new CachedBitmap(bitFrame, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            bitViewer.Image1.EndInit();

            bitViewer.Show();
            bitViewer.Title = name;
        }

        /// <summary>
        /// Looks up a BitmapCodecInfo property by name through reflection, so a misspelt name
        /// (GetProperty returns null), a getter that throws or a null CodecInfo all end in the
        /// catch and give Incomplete for that property alone.
        /// </summary>
        TestStatus TestPrintCodecInfo(BitmapDecoder decoder, string propName)
        {
            object val = null;
            try
            {
                val = decoder.CodecInfo.GetType().GetProperty(propName).GetValue(decoder.CodecInfo, null);
            }
            catch (Exception)
            {
                testLogger.WriteLine("CodecInfoTest: Failed to get value for '" + propName + "'", MessageType.Warning);
                return TestStatus.Incomplete;
            }

            // ContainerFormat is a Guid and prints in its hyphenated form; the Boolean properties
            // print as True or False.
            testLogger.WriteLine("CodecInfoTest: " + propName + " = '" + val.ToString() + "'", MessageType.Information);
            return TestStatus.Finished_Pass;
        }


        /// <summary>
        /// Queries twelve CODEC info properties one at a time and folds their results, so one
        /// failed lookup does not stop the rest from being logged.
        /// </summary>
        TestStatus TestDecoderInfo(BitmapDecoder decoder)
        {
            TestStatus testStatus = default(TestStatus);

            testStatus = Util.AggregateStatus(TestPrintCodecInfo(decoder, "Author"), testStatus);
            testStatus = Util.AggregateStatus(TestPrintCodecInfo(decoder, "ContainerFormat"), testStatus);
            testStatus = Util.AggregateStatus(TestPrintCodecInfo(decoder, "DeviceManufacturer"), testStatus);
            testStatus = Util.AggregateStatus(TestPrintCodecInfo(decoder, "DeviceModels"), testStatus);
            testStatus = Util.AggregateStatus(TestPrintCodecInfo(decoder, "FileExtensions"), testStatus);
            testStatus = Util.AggregateStatus(TestPrintCodecInfo(decoder, "FriendlyName"), testStatus);
            testStatus = Util.AggregateStatus(TestPrintCodecInfo(decoder, "MimeTypes"), testStatus);
            testStatus = Util.AggregateStatus(TestPrintCodecInfo(decoder, "SpecificationVersion"), testStatus);
            testStatus = Util.AggregateStatus(TestPrintCodecInfo(decoder, "SupportsAnimation"), testStatus);
            testStatus = Util.AggregateStatus(TestPrintCodecInfo(decoder, "SupportsLossless"), testStatus);
            testStatus = Util.AggregateStatus(TestPrintCodecInfo(decoder, "SupportsMultipleFrames"), testStatus);
            testStatus = Util.AggregateStatus(TestPrintCodecInfo(decoder, "Version"), testStatus);

            return testStatus;
        }
    }
}
