using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace QuateVia.compression
{
    public class ZipFileExtractor {
        private ExtractionProgressDelegate progressListener;
        private long totalFiles = 0;
        private long processedFiles = 0;

        static ZipFileExtractor()
        {
            // Same process-wide UTF-8 code page as ZipFileCreator, so names written there read
            // back intact.
            ZipStrings.CodePage = 65001;
        }

        public ZipFileExtractor()
        {
        }

        public bool Running { get; set; }

        /** Extracts file(s) from archive(s), please see SharpZipLib.ExtractZip() for optional parameters */
        public void ExtractFiles(ExtractionProgressDelegate progressListener, params ExtractInfo[] extractInfos)
        {
            if (Running)
            {
                throw new InvalidOperationException("ZipFileExtractor already running!");
            }

            Running = true;
            try {
            totalFiles = 0;
            processedFiles = 0;
            this.progressListener = progressListener;

            FastZip fz = null;

            if (progressListener != null)
            {
                fz = new FastZip(new FastZipEvents() {ProcessFile = ProcessFileMethod});

                // Opens each archive beforehand just to count its entries, and only when progress
                // is requested.
                foreach (ExtractInfo ei in extractInfos)
                {
                    using (ZipFile zip = new ZipFile(ei.archiveFile))
                    {
                        totalFiles += zip.Count;
                    }
                }
            }
            else
            {
                fz = new FastZip();
            }

            foreach (ExtractInfo ei in extractInfos)
            {
                if (!Directory.Exists(ei.destinationDir))
                {
                    Directory.CreateDirectory(ei.destinationDir);
                }
                // No filter, so every entry is extracted and files already in destinationDir are
                // overwritten.
                fz.ExtractZip(ei.archiveFile, ei.destinationDir, null);
            }

            // A cancel after the last per-file callback still surfaces here. Otherwise Running is
            // cleared for the next call.
            if (!Running)
            {
                throw new OperationCanceledException("Zip extraction canceled");
            }

            Running = false;
            } catch {
                Running = false;
                throw;
            }
        }

        /** So we can update progress indicator, this is called when each file is processed */
        private void ProcessFileMethod(object sender, ScanEventArgs args)
        {
            // One step per extracted file. ContinueRunning false plus the throw stops extraction,
            // and Running stays false.
            progressListener((float)++processedFiles / (float)totalFiles);

            if (!Running)
            {
                args.ContinueRunning = false;
                throw new OperationCanceledException("Zip extraction canceled");
            }
        }

        /** Reads a single file from a zip file and returns it as a string. 
         * This is useful for reading small files from archives, such as archive version, info file etc. 
         * Please use extract method + progress listener for larger files and several files. */
        public static string ReadZipAsString(FileInfo file, string entryName)
        {
            // The reader picks up a UTF-8 or other byte-order mark and defaults to UTF-8
            // otherwise.
            string result = null;

            ZipFile zf = new ZipFile(file.FullName);
            try {
                zf.IsStreamOwner = false;
                ZipEntry entry = zf.GetEntry(entryName);
                using (Stream stream = zf.GetInputStream(entry))
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                }
            } finally {
                zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                zf.Close(); // Ensure we release resources
                zf = null;
            }
            
            return result;
        }
    }
}
