/*
 * Turns a plain-text letter list into the content items of a GeneralDimension. Parsed lists are
 * cached in the static difficultyAdjustedContents by content name, so every load under the same
 * name returns the same list object. In debug builds it also logs items whose sounds cannot be
 * found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using QuateVia.adaptation.dimension;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adaptation.generaldimension{
public class LetterDimension : GeneralDimension {

    public LetterDimension(ContentType contentType, string dimensionName, string contentData, string contentName, RequirementType requirementType, DistractorGenerator distractorGenerator, int howManyTargetsForHard, bool onlyHard, TargetSelector targetSelector) : base(contentType, dimensionName, requirementType, null, distractorGenerator, howManyTargetsForHard, onlyHard, targetSelector) {
        // Null or empty text throws, before anything is parsed or cached.
        if (string.IsNullOrEmpty(contentData)) {
			throw new ArgumentException("Invalid letter contents");
		}
        this.difficultyAdjustedContent = loadContent(contentData, contentName);
    }

    /// <summary>
    /// Each non-blank line not starting with "#" holds space-separated items, optionally followed
    /// by "|" and forbidden distractors in lower case. For example, "b d | p q" adds items b and d,
    /// which share the list [p, q]. An item repeated on a later line is logged and skipped, keeping
    /// its first forbidden list.
    /// </summary>
    public static List<ContentData> loadContent(string contentData, string contentName) {
        List<ContentData> content = new List<ContentData>();
        using (TextReader reader = new StringReader(contentData)) {
            // A cached, non-empty list for the name is returned without reading the text; a null
            // name neither reads nor fills the cache.
            if (contentName != null && difficultyAdjustedContents.ContainsKey(contentName)) {
                content = difficultyAdjustedContents[contentName];
            } else {
                content = new List<ContentData>();
            }

            // Init the sequence items
            if (content.Count > 0) {
                return content;
            }

            string line;
            List<string> usedContentInDimension = new List<string>();
            while ((line = reader.ReadLine()) != null) {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) {
                    continue;
                }
                List<string> forbiddenDistractors = null;
                if (line.Contains("|")) {
                    // Only the text between the first and second "|" is read as forbidden
                    // distractors.
                    string[] lineParts = line.Split('|');
                    line = lineParts[0].Trim();
                    string[] forbidokas = lineParts[1].Trim().Split(' ');
                    forbiddenDistractors = new List<string>(forbidokas.Length);
                    foreach (string forbidden in forbidokas) {
                        if (forbidden.Trim().Length > 0) {
                            forbiddenDistractors.Add(forbidden.Trim().ToLower());
                        }
                    }
                }

                // Collapsing whitespace runs after the trim keeps Split(' ') from yielding empty
                // items.
                line = Regex.Replace(line, "\\s+", " ");
                // all letters in the line are added to the word list
                string[] lineLetters = line.Split(' ');
                for (int j = 0; j < lineLetters.Length; j++) {
                    if (usedContentInDimension.Contains(lineLetters[j])) {
                        UnityEngine.Debug.Log("Duplicate item " + lineLetters[j]);
                    } else {
                        usedContentInDimension.Add(lineLetters[j]);
                        ContentData contentItem = new ContentData();
                        contentItem.content = lineLetters[j];
                        contentItem.forbiddenDistractors = forbiddenDistractors;
                        content.Add(contentItem);
                    }
                }
            }
            // For items with instances, instances without a sound are logged, and a line listing
            // the item and the instances that do have sounds is printed. Items without instances
            // only get the log.
            if (Game.IsDebugBuild) {
                foreach (ContentData cData in content) {
                    List<string> alternatives = new List<string>();
                    bool needsToBeFixed = false;
                    if (cData.instances.Count > 0)
                    {
                        for (int i = 0; i < cData.instances.Count; i++)
                        {
                            var instanceL = cData.instances[i];
                            RandomSound sound = TrialItem.FindItemSound(instanceL);
                            if (sound == null)
                            {
                                UnityEngine.Debug.Log(instanceL + " is missing sound.");
                                needsToBeFixed = true;

                            }
                            else
                            {
                                alternatives.Add(instanceL);
                            }
                        }
                    }
                    else
                    {
                        RandomSound sound = TrialItem.FindItemSound(cData.content);
                        if (sound == null)
                        {
                            UnityEngine.Debug.Log(cData.content + " is missing sound.");
                        }
                    }
                    if (needsToBeFixed)
                    {
                        // ugly but easy for you to copy paste and fix:
                        StringBuilder replacement = new StringBuilder();
                        replacement.Append("Here's a replacement for you:");
                        replacement.Append(cData.content);
                        for (int i = 0; i < alternatives.Count; i++) {
                            replacement.Append(" ");
                            replacement.Append(alternatives[i]);
                        }
                        UnityEngine.Debug.Log(replacement);
                    }
                }
            }

            // Stores the parsed list so later loads under this name return this same object.
            if (contentName != null) {
                difficultyAdjustedContents[contentName] = content;
            }
        }
        return content;
    }
}
}
