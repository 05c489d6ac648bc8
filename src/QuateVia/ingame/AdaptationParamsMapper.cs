/*
 * Builds, once per process in the static constructor, a map from each adaptation class's nested
 * AdaptationParams enum members to the value type named by their TemplateAttribute;
 * GetExpectedType then answers lookups against that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QuateVia.adaptation;

namespace QuateVia.ingame
{
	public class AdaptationParamsMapper
	{
		/// <summary>
		/// Keys are boxed enum values from different nested enums; Enum equality also compares the
		/// enum type, so same-numbered members of different enums stay distinct.
		/// </summary>
		static Dictionary<Enum, Type> knownTemplates;
		static AdaptationParamsMapper()
		{
			knownTemplates = new Dictionary<Enum, Type>();
			var values = (AdaptationType[])Enum.GetValues(typeof(AdaptationType));
			foreach (var value in values)
			{
				if (value == AdaptationType.UNDEFINED)
				{
					continue;
				}
				try
				{
					var adaptationClass = AdaptationFinder.GetAdaptationClass(value);
					//find nested enum with templates for the given adaptation class
					var nestedEnums = adaptationClass.GetNestedType("AdaptationParams");
					// Classes without an AdaptationParams type add nothing.
					if (nestedEnums == null)
					{
						continue;
					}
					// Only fields carrying TemplateAttribute are mapped.
					knownTemplates.AddRange(nestedEnums.GetFields().Where(fieldInfo => Attribute.IsDefined(fieldInfo, typeof(TemplateAttribute)))
						.Select(fieldInfo => new { Value = (Enum)fieldInfo.GetValue(null), Template = (TemplateAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(TemplateAttribute)) })
						.ToDictionary(x => x.Value, x => x.Template.ValueType));
				}
				catch
				{
					// A failure for one adaptation type is logged and the loop continues with the
					// next.
					Debug.LogWarning("Adaptation type " + value + " not implemented");
				}
			}
		}

		public static Type GetExpectedType(Enum enumKey)
		{
			if (knownTemplates.ContainsKey(enumKey))
			{
				return knownTemplates[enumKey];
			}
			else
			{
				throw new Exception(enumKey + " not mapped - does the adaptation class have AdaptationParams enum with the Types specified with a template attribute?");
			}
		}
	}
}
