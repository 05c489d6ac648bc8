using QuateVia.files;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace QuateVia.compression
{

    /// <summary>
    /// One run at a time per instance, guarded by Running. Setting Running to false during a run
    /// cancels it at the next processed file.
    /// </summary>
    public class ZipFileCreator
    {
        private int processedFiles = 0;
        private int totalFiles = 0;
        private ArchivingProgressDelegate progressListener;

        static ZipFileCreator()
        {
            // 65001 is the UTF-8 code page, so non-ASCII entry names keep their characters. The
            // setting is static and shared with everything else using SharpZipLib.
            ZipStrings.CodePage = 65001;
        }

        public ZipFileCreator()
        {
        }

        public bool Running { get; set; }

        /** Creates zip file (or several) by performing given ArchiveInfo.
         * You can check status of archiving with "progressListener" listener. If it's null, not progress update is meant to be received, 
         * procedure might be started faster
         * Please see SharpZipLib CreateZip method for optional parameters
         * NOTE: Every time this method is called, ZipFileCreator.Running property must equal false
         * Exceptions: InvalidOperationException if ZipFileCreator is already running when this method is called
         * */
        public ProcessDoneResult CompressFiles(ArchivingProgressDelegate progressMethod, params ArchiveInfo[] archives)
        {
            if (Running)
            {
                throw new InvalidOperationException("ZipFileCreator already running!");
            }

            Running = true;
            try
            {
            progressListener = progressMethod;

            FastZip fz = null;

            for (int i = 0; i < archives.Length; i++)
            {
                ArchiveInfo ai = archives[i];

                // Every destination's parent folder is created before any compression starts.
                FileInfo archiveFile = new FileInfo(ResourceListHelper.NormalizeDirectory(ai.destinationArchivePath));

                DirectoryInfo directory = archiveFile.Directory;
                if (!directory.Exists)
                {
                    directory.Create();
                    directory.Refresh();
                }

                // ArchiveInfo is a struct, so the absolute path has to be written back into the
                // array. This also changes the caller's array when it is passed explicitly.
                ai.destinationArchivePath = archiveFile.FullName;
                archives[i] = ai;
            }

            // The source trees are walked to count files only when progress is requested.
            if (progressListener != null)
            {
                processedFiles = 0;
                totalFiles = 0;
                for (int i = 0; i < archives.Length; i++)
                {
                    ArchiveInfo ai = archives[i];

                    string[] folderPaths = ai.sourceFolderPaths.Split('|');

                    foreach (string path in folderPaths)
                    {
                        // Counts files only, because ProcessFile fires per file and empty folders
                        // are not stored.
                        totalFiles += FolderContentsCount(path);
                    }
                }

                fz = new FastZip(new FastZipEvents() { ProcessFile = ProcessFileMethod });
            }
            else
                fz = new FastZip();

            for (int i = 0; i < archives.Length; i++)
			{
                ArchiveInfo ai = archives[i];

                string[] folderPaths = ai.sourceFolderPaths.Split('|');
                bool firstFolder = true;

                foreach (string path in folderPaths)
                {
                    DirectoryInfo inputDirectory = new DirectoryInfo(path);
                    if (!inputDirectory.Exists)
                    {
                        throw new IOException("Invalid folder " + path);
                    }

                    fz.CreateEmptyDirectories = false;

                    try
                    {
                        // Recurses into all subfolders with no file filter. The first folder makes
                        // the archive, and each later one is added to it.
                        if (firstFolder)
                            fz.CreateZip(ai.destinationArchivePath, inputDirectory.FullName, recurse:true, fileFilter:null);
                        else
                            AddFolder(ai.destinationArchivePath, inputDirectory);
                        firstFolder = false;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("ZipFileCreator.CompressFiles - error compressing " + ai.destinationArchivePath + " to " + inputDirectory.FullName);
                        throw e;
                    }
                }
			}

            // Reports a cancel made after the last per-file callback. Otherwise Running is
            // cleared, which allows the next call.
            if (!Running)
            {
                throw new OperationCanceledException("Zip creation canceled");
            }

            Running = false;

            return ProcessDoneResult.OK;
            }
            finally
            {
                Running = false;
            }
        }

        /// <summary>
        /// Adds every file under the folder to an existing archive, named relative to the folder as
        /// FastZip names them, with the same per-file progress and cancel.
        /// </summary>
        private void AddFolder(string archivePath, DirectoryInfo folder)
        {
            using (ZipFile zip = new ZipFile(archivePath))
            {
                zip.BeginUpdate();
                foreach (FileInfo file in folder.GetFiles("*", SearchOption.AllDirectories))
                {
                    zip.Add(file.FullName, file.FullName.Substring(folder.FullName.Length + 1));
                    if (progressListener != null)
                        ProcessFileMethod(this, new ScanEventArgs(file.FullName));
                }
                zip.CommitUpdate();
            }
        }

        /** So we can update progress indicator, this is called when each file is processed */
        private void ProcessFileMethod(object sender, ScanEventArgs args)
        {
            // Called once per file, so progress climbs from 1/total to 1.0. Folders with no files
            // never reach this, so it never divides by zero here.
            progressListener((float)++processedFiles / (float)totalFiles);

            if (!Running)
            {
                // Stops FastZip and throws. Running stays false, so a later CompressFiles call is
                // accepted.
                args.ContinueRunning = false;
                throw new OperationCanceledException("Zip creation canceled");
            }
        }

        /// <summary>
        /// Recursive file count over the whole tree. Folders themselves are not counted.
        /// </summary>
        private int FolderContentsCount(string path)
        {
            int total = Directory.GetFiles(path).Length;

            string[] directories = Directory.GetDirectories(path);

            foreach (string path2 in directories)
            {
                total += this.FolderContentsCount(path2);
            }

            return total;
        }

        /// <summary>
        /// The text is stored as UTF-8 bytes in a single entry.
        /// </summary>
        public static void CreateZip(FileInfo zipFile, string text, string fileName, List<FileInfo> extraFiles = null)
        {
            byte[] inBytes = Encoding.UTF8.GetBytes(text);

            CreateZip(zipFile, inBytes, fileName, extraFiles);
        }

        /// <summary>
        /// Writes one entry called fileName, then each extra file under its bare file name, all
        /// stamped with the current time. An existing zipFile is overwritten.
        /// </summary>
        public static void CreateZip(FileInfo zipFile, byte[] bytes, string fileName, List<FileInfo> extraFiles = null)
        {
            DirectoryInfo parentDir = zipFile.Directory;
            if (!parentDir.Exists)
            {
                parentDir.Create();
            }

            try
            {
                using (MemoryStream data = new MemoryStream(bytes, 0, bytes.Length))
                using (FileStream fileOut = new FileStream(zipFile.FullName, FileMode.Create))
                using (ZipOutputStream zipStream = new ZipOutputStream(fileOut))
                {
                    // 9 is the strongest compression level.
                    zipStream.SetLevel(9);

                    ZipEntry newEntry = new ZipEntry(fileName);
                    newEntry.DateTime = System.DateTime.Now;
                    zipStream.PutNextEntry(newEntry);
                    StreamUtils.Copy(data, zipStream, new byte[4096]);
                    zipStream.CloseEntry();

                    if (extraFiles != null)
                    {
                        foreach(FileInfo fi in extraFiles)
                        {
                            ZipEntry newEntry2 = new ZipEntry( Path.GetFileName(fi.FullName) );
                            newEntry2.DateTime = System.DateTime.Now;
                            zipStream.PutNextEntry( newEntry2 );

                            using( var fs = fi.OpenRead() )
                            {
                                StreamUtils.Copy(fs, zipStream, new byte[4096]);
                            }

                            zipStream.CloseEntry();
                        }
                    }

                    // Disposing zipStream still finishes the archive, but leaves closing fileOut
                    // to its own using block.
                    zipStream.IsStreamOwner = false;
                }

                // Refreshed so callers see the new existence and length.
                zipFile.Refresh();
            }
            catch (IOException e)
            {
                // Only IOExceptions are routed here. Other exceptions propagate to the caller.
                FileOperations.CheckDiskFullException(e);
            }
        }

        /// <summary>
        /// Logs and returns false on any failure instead of throwing. A partly written file may
        /// remain.
        /// </summary>
        public static bool CreateZip(string zipFileName, string sourceFolder, Predicate<FileInfo> fileNameFilter = null, Predicate<string> folderNameFilter = null)
        {
            try
            {
                using (FileStream fsOut = File.Create(zipFileName))
                {
                    using (ZipOutputStream zipStream = new ZipOutputStream(fsOut))
                    {
                        zipStream.SetLevel(9); //0-9, 9 being the highest compression
                        zipStream.Password = null; // Null is the same as not setting.

                        // This setting will strip the leading part of the folder path in the entries, to
                        // make the entries relative to the starting folder.
                        // To include the full path for each entry up to the drive root, assign folderOffset = 0.
                        int folderOffset = sourceFolder.Length + (sourceFolder.EndsWith("\\") ? 0 : 1);

                        CompressFolder(sourceFolder, zipStream, folderOffset, fileNameFilter, folderNameFilter);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to write ZIP " + zipFileName + ", exception: " + e);
                Debug.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Files first, then subfolders. A folder that fails folderNameFilter is skipped with its
        /// whole subtree, and that filter receives full paths.
        /// </summary>
        private static void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset, Predicate<FileInfo> fileNameFilter, Predicate<string> folderNameFilter)
        {
            string[] files = Directory.GetFiles(path);

            foreach (string filename in files)
            {
                FileInfo fi = new FileInfo(filename);

                // skip files failing the filter comparison
                if(fileNameFilter != null && !fileNameFilter(fi))
                {
                    continue;
                }

                string entryName = filename.Substring(folderOffset); // Makes the name in zip based on the folder
                entryName = ZipEntry.CleanName(entryName); // Removes drive from name and fixes slash direction
                ZipEntry newEntry = new ZipEntry(entryName);
                newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity

                // Size is declared up front, so CloseEntry fails if the file changes length while
                // it is being copied.
                newEntry.Size = fi.Length;

                zipStream.PutNextEntry(newEntry);

                // Zip the file in buffered chunks
                // the "using" will close the stream even if an exception occurs
                byte[] buffer = new byte[4096];
                using (FileStream streamReader = File.OpenRead(filename))
                {
                    StreamUtils.Copy(streamReader, zipStream, buffer);
                }
                zipStream.CloseEntry();
            }
            string[] folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
            {
                // skip folders failing the filter comparison
                if(folderNameFilter != null && !folderNameFilter(folder))
                {
                    continue;
                }

                CompressFolder(folder, zipStream, folderOffset, fileNameFilter, folderNameFilter);
            }
        }
    }
}
