/*
 * Builds one static table that maps enum values carrying a TemplateAttribute to the value type the
 * attribute names, and answers lookups against it. The static constructor first scans the public
 * static fields of BaseModuleParams. It then walks every IngameModule except None, resolves the
 * module's type, and scans the public static fields of its nested ModuleParams type in the same
 * way. GetExpectedType only reads the finished table.
 */
using static QuateVia.ingame.BaseTrialGame;

namespace QuateVia.ingame
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using UnityEngine;

    public class ModuleParamsMapper
    {
        /// <summary>
        /// Keys are boxed enum values, and Enum equality compares both type and value, so equal
        /// numbers from different enums stay separate keys.
        /// </summary>
        private static Dictionary<Enum, Type> knownTemplates = new Dictionary<Enum, Type>();

        static ModuleParamsMapper()
        {
            // This scan is outside the try, so any exception here, such as a duplicate key from
            // ToDictionary, surfaces as a TypeInitializationException on first use of the class.
            knownTemplates.AddRange(
                typeof(BaseModuleParams).GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Where(fieldInfo => Attribute.IsDefined(fieldInfo, typeof(TemplateAttribute)))
                    .Select(fieldInfo => new
                                         {
                                             Value = (Enum) fieldInfo.GetValue(null), 
                                             Template = (TemplateAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(TemplateAttribute))
                                         })
                    .ToDictionary(x => x.Value, x => x.Template.ValueType));
            var gameModuleValues = (IngameModule[]) Enum.GetValues(typeof(IngameModule));

            foreach (var gameModuleValue in gameModuleValues)
            {
                if (gameModuleValue == IngameModule.None)
                {
                    continue;
                }
                try
                {
                    var gameModuleType = IngameModuleFinder.GetGameModuleType(gameModuleValue);
                    // GetNestedType(string) finds only public nested types, and modules without
                    // one are skipped quietly.
                    var innerType = gameModuleType.GetNestedType("ModuleParams");
                    if (innerType == null)
                    {
                        continue;
                    }

                    knownTemplates.AddRange(
                        innerType.GetFields(BindingFlags.Public | BindingFlags.Static)
                            .Where(fieldInfo => Attribute.IsDefined(fieldInfo, typeof(TemplateAttribute)))
                            .Select(fieldInfo => new
                                                 {
                                                     Value = (Enum) fieldInfo.GetValue(null), 
                                                     Template = (TemplateAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(TemplateAttribute))
                                                 })
                            .ToDictionary(x => x.Value, x => x.Template.ValueType));
                }
                catch
                {
                    // Any failure in this block is logged as not implemented and the loop moves
                    // on, including a failed type lookup or duplicate keys within one module.
                    Debug.LogError(gameModuleValue + " not implemented");
                }
            }
        }

        /// <summary>
        /// Returns the mapped type, or throws a plain Exception for any key that no scan
        /// registered.
        /// </summary>
        public static Type GetExpectedType(Enum enumKey)
        {
            if (knownTemplates.ContainsKey(enumKey))
            {
                return knownTemplates[enumKey];
            }

            throw new Exception(
                enumKey
                + " not mapped - does the module class have ModuleParams enum with the Types specified with a template attribute?");
        }
    }
}
