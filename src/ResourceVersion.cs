/// <summary>
/// Pairs a resource's file path with its directory path, both set once by the constructor and
/// read-only afterwards.
/// </summary>
public class ResourceVersion
{
    public readonly string filePath;
    public readonly string directoryPath;

    public ResourceVersion( string fileName, string directoryName )
    {
        this.filePath = fileName;
        this.directoryPath = directoryName;
    }
}

class ResourceVersions
{
    public System.Collections.Generic.List<ResourceVersion> files = new System.Collections.Generic.List<ResourceVersion>(0);
}
