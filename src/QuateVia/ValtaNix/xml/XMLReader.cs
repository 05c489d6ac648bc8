using System;
using System.Xml;
using System.IO;

namespace QuateVia.ValtaNix.xml
{
public class XMLReader
{
	private XmlDocument document;
		
	/// <summary>
	/// Opens an XML file as document.
	/// </summary>
	/// <remarks>
	/// This constructor loads an XML file.
	/// </remarks>
	public XMLReader(FileInfo file) {
		document = new XmlDocument ();
		// No resolver, so external entities and DTDs are not fetched while loading.
		document.XmlResolver = null;
		document.Load(file.FullName);
	}

    public XMLReader(UnityEngine.Object resource) {
        document = new XmlDocument();
        document.XmlResolver = null;
        // The resource must be a TextAsset, otherwise the cast throws.
        UnityEngine.TextAsset textAsset = (UnityEngine.TextAsset)resource;
        using(TextReader reader = new StringReader(textAsset.text)) {
            document.Load(reader);
        }
    }
	
	/// <summary>
	/// Gets the XML document.
	/// </summary>
	/// <returns>
	/// Returns the XML document loaded in the constructor of this class.
	/// </returns>
	public virtual XmlDocument GetDocument()
	{
		return document;
	}

	/// <summary>
	/// Gets the root element of the XML document
	/// </summary>
	/// <returns>
	/// Returns the root element of the XML document, or null if there is no document.
	/// </returns>
	public virtual XmlElement GetRootElement()
	{
		if(document != null) {
			return document.DocumentElement;
		}
		return null;
	}
}
}
