namespace QuateVia.compression
{
    /// <summary>
    /// One archive path and target folder for ZipFileExtractor.ExtractFiles.
    /// </summary>
    public struct ExtractInfo
    {
        /// <summary>
        /// Full path to file to extract
        /// </summary>
        public string archiveFile;
        /// <summary>
        /// Destination directory
        /// </summary>
        public string destinationDir;

        public ExtractInfo(string file, string destinationDir)
        {
            this.archiveFile = file;
            this.destinationDir = destinationDir;
        }

        public override string ToString()
        {
            return archiveFile + " , " + destinationDir;
        }
    }

    /// <summary>
    /// ZipFileCreator.CompressFiles splits sourceFolderPaths on '|', and every folder in it must
    /// exist, or it throws IOException.
    /// </summary>
    public struct ArchiveInfo
    {
        /// <summary>
        /// Full path for the archive to be created
        /// </summary>
        public string destinationArchivePath;
        /// <summary>
        /// Full path to folder to archive, multiple folders can be separated by pipe ("|") symbols; 
        /// or ExcludeProfileData to save entire project excluding profile data
        /// </summary>
        public string sourceFolderPaths;

        public override string ToString()
        {
            return destinationArchivePath + " , " + sourceFolderPaths;
        }
    }
}
