/*
 * Static lookups on an XmlElement: the first direct child element with a name, and an attribute
 * value by name. Both return null for a null element, a null or empty name, or no match.
 */
using System;
using System.Xml;

using UnityEngine;

namespace QuateVia.ValtaNix.xml
{
public class XMLHelper
{

	public XMLHelper () {
	}

	public static XmlElement GetChildElementIC(XmlElement element, String childName)
	{
		if(element == null || childName == null || childName.Length <= 0) {
			return null;
		}
		
		XmlNodeList nodes = element.ChildNodes;
		foreach (object o in nodes)
		{
			// Text and other non-element child nodes fail this cast and are skipped.
			XmlElement child = o as XmlElement;
			if (child != null && child.Name.Equals(childName))
			{
				return child;
			}
		}
		return null;
	}

	public static String GetAttrValIC(XmlElement element, String attributeName)
	{
		if(element == null || attributeName == null || attributeName.Length <= 0) {
			return null;
		}
		
		XmlAttributeCollection collection = element.Attributes;
		foreach (object o in collection)
		{
			XmlAttribute attr = (XmlAttribute)o;
			if (attr.Name.Equals(attributeName))
			{
				String val = attr.Value;
				// An empty attribute value is returned as null, the same as a missing attribute.
				if(val == null || val.Length <= 0) {
					return null;
				}
				return val;
			}
		}
		return null;
	}
}
}
