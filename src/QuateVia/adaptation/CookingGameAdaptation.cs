/*
 * Parses a text content file into ingredients, tools, named item sets and recipes, then runs one
 * randomly chosen recipe as a series of multiple-choice trials, one per step. SetupAdaptation
 * reads the file in two passes: the first builds the item and item-set tables, and the second
 * builds recipes whose steps look names up in those tables. SetContent must follow it, since it
 * picks the recipe and splits all tools into the recipe's own tools and distractor tools. Each
 * GetNextTrialInternal call turns the current step into ingredient items followed by tool items,
 * and each non-canceled TrialFinished moves on to the next step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using QuateVia.levels;
using QuateVia.stringutils;
using QuateVia.ingame;
using QuateVia.Analysis;
using QuateVia.Protobuf.Logging;
using QuateVia.player;

namespace QuateVia.adaptation
{
	public class CookingGameAdaptation : AdaptationBase
	{
		/// <summary>
		/// Keys read through GetAdaptationParam; contentFile carries a string path that replaces
		/// the default content file.
		/// </summary>
		public enum AdaptationParams {
			[Template(typeof(string))]
			contentFile	
		}

		/// <summary>
		/// One named entry from the content file. Ingredient and tool entries are shared instances
		/// from the items table, and Equals is not overridden, so Contains checks on item lists
		/// match them by reference.
		/// </summary>
		public class RecipeItem {

			public string name;

			public RecipeItemType type;

			public string image;

			public string color;

			public string toolID;

			public RecipeItem()
			{
			}

			public override string ToString()
			{
				return $"[{name}:{type}]";
			}
		}

		public enum RecipeItemType
		{
			Ingredient,
			Tool,
			ItemSet
		}

		/// <summary>
		/// One recipe step: its instruction text, required items, items given as '|' alternatives,
		/// and wrong choices.
		/// </summary>
		public class RecipeStep
		{
			public string text;
			public List<RecipeItem> targets = new List<RecipeItem>();
			public List<RecipeItem> optionalTargets = new List<RecipeItem>();
			public List<RecipeItem> distractors = new List<RecipeItem>();
		}

		public class Recipe
		{
			public string name;
			public List<RecipeStep> steps;
			/// <summary>
			/// Caps the number of tool items a trial shows when it fills up with distractor tools;
			/// GetNextTrialInternal also caps it at 4.
			/// </summary>
			public int maxTools = 4;

			/// <summary>
			/// Parses a header such as [Soup] or [Soup | maxtools="3"]. The name runs from the
			/// second character up to the '|', or up to the last character, and is then trimmed.
			/// Example: the second header gives name Soup and maxTools 3.
			/// </summary>
			public Recipe(string line)
			{
				if( line.Contains('|'))
				{
					name = line.Substring( 1, line.IndexOf( '|')-1);

					string maxTool = GetParameterValue("maxtools=", line);
					// An absent parameter gives null and an empty one gives an empty string, and
					// both keep the default of 4. A non-numeric value leaves maxTools at 0,
					// because TryParse writes 0 when it fails.
					if( !string.IsNullOrEmpty( maxTool))
						int.TryParse( maxTool, out maxTools);
				}
				else
				{
					name = line.Substring( 1, line.Length-2);
				}
				name = name.Trim();

				this.steps = new List<RecipeStep>();
			}

			/// <summary>
			/// Collects each Tool-type item from the required and optional targets of all steps,
			/// once each, in first-seen order; ingredients and item sets are ignored.
			/// </summary>
			public List<RecipeItem> GetToolsNeeded()
			{
				List<RecipeItem> results = new List<RecipeItem>();
				foreach( RecipeStep recipeStep in this.steps)
				{
					foreach(RecipeItem ri in recipeStep.targets)
					{
						if( ri.type == RecipeItemType.Tool && !results.Contains( ri))
							results.Add( ri);
					}

					foreach(RecipeItem ri in recipeStep.optionalTargets)
					{
						if( ri.type == RecipeItemType.Tool && !results.Contains( ri))
							results.Add( ri);
					}
				}
				return results;
			}

			public override string ToString()
			{
				return $"Recipe '{name}' with {steps.Count} steps";
			}
		}

		/// <summary>
		/// Resource path of the content text; SetupAdaptation may replace it from the level's
		/// adaptation parameters.
		/// </summary>
		string contentFile = "levels/CookingGameContent.txt";
		/// <summary>
		/// Ingredients and tools by name; a later definition with the same name replaces the
		/// earlier one.
		/// </summary>
		Dictionary<string, RecipeItem> items = new Dictionary<string, RecipeItem>();
		/// <summary>
		/// Member lists stored by a set= parameter, keyed by the name of the entry that carries it.
		/// </summary>
		Dictionary<string, List<RecipeItem>> itemSets = new Dictionary<string, List<RecipeItem>>();
		List<Recipe> recipes = new List<Recipe>();
		/// <summary>
		/// Scratch list for one trial's tool items, cleared and refilled on every
		/// GetNextTrialInternal call; AddRange copies its contents into trial.Items.
		/// </summary>
		List<TrialItem> tempList = new List<TrialItem>();
		int trialsLeft = 0;		

		List<RecipeItem> recipeTools;
		List<RecipeItem> distractorTools;

		/// <summary>
		/// Drawn once in SetupAdaptation and passed to the tool shuffle of every step.
		/// </summary>
		int constantSeed;
		int currentRecipeStep;
		public List<string> IntroTexts { get; private set; }
		public Recipe CurrentRecipe { get; private set; }
		/// <summary>
		/// Throws once the last step has finished, because currentRecipeStep then equals the step
		/// count.
		/// </summary>
		public RecipeStep CurrentRecipeStep => this.CurrentRecipe.steps[ this.currentRecipeStep];
		public int CurrentRecipeStepIndex => this.currentRecipeStep;

		/// <summary>
		/// Ingredient targets, optional targets and distractors are added first, then trimmed and
		/// shuffled. The tool items are appended after them with their own seeded shuffle.
		/// </summary>
		public override Trial GetNextTrialInternal()
		{ 
			RecipeStep recipeStep = CurrentRecipe.steps[currentRecipeStep];

			Trial trial = new Trial();
			trial.IsMultipleChoice = true;
			trial.TextInstruction = recipeStep.text;

			foreach (RecipeItem item in recipeStep.targets)
			{
				if (item.type == RecipeItemType.Ingredient)
				{
					AddRecipeItemToTrial(trial, item, true);
				}
			}
			foreach (RecipeItem item in recipeStep.optionalTargets)
			{
				if (item.type == RecipeItemType.Ingredient)
				{
					AddRecipeItemToTrial(trial, item, true);
				}
			}
			foreach (RecipeItem item in recipeStep.distractors)
			{
				if (item.type == RecipeItemType.Ingredient)
				{
					AddRecipeItemToTrial(trial, item, false);
				}
			}

			// Trims from the end while more than nine items remain, so distractors, which were
			// added last, go first; it stops at the first target it meets, so this loop never
			// drops a target. Example: 3 targets and 8 distractors make 11 items, and the last 2
			// distractors are removed, leaving 9.
			while (trial.Items.Count > 9)
			{
				if (trial.Items[trial.Items.Count - 1].isTarget)
					break;
				trial.Items.RemoveAt(trial.Items.Count - 1);
			}

			trial.Items.Shuffle();

			this.tempList.Clear();

			// Every tool the recipe needs appears in every step, and it is a target only when the
			// current step requires it or lists it as an alternative.
			foreach( RecipeItem recipeItem in this.recipeTools)
			{
				TrialItem trialItem = RecipeItemToTrialItem( recipeItem, recipeStep.targets.Contains(recipeItem) || recipeStep.optionalTargets.Contains( recipeItem));
				tempList.Add( trialItem);
			}

			// Distractor tools fill the tool count up to min(4, maxTools). Example: maxTools 4
			// with 2 recipe tools adds 2 distractor tools; with 5 recipe tools the loop does not
			// run and all 5 are shown. Distractors are taken from the front of the list that
			// SetContent shuffled.
			int numTools = Mathf.Min( 4, this.CurrentRecipe.maxTools);
			int count = recipeTools.Count;
			for( int i = 0; i < numTools-recipeTools.Count;i++)
			{
				// Stops early when there are fewer distractor tools than free slots.
				if( this.distractorTools.Count <= i)
					break;

				if( recipeTools.Contains( distractorTools[i]))
					continue;

				TrialItem trialItem = RecipeItemToTrialItem( distractorTools[i], false);
				tempList.Add( trialItem);
			}
			
			// Only the tool items get the fixed seed; the ingredient items were shuffled before
			// without it and stay ahead of the tools in trial.Items.
			tempList.Shuffle( constantSeed);
			trial.Items.AddRange( this.tempList);

			return trial;
		}

		/// <summary>
		/// Ingredients become MODEL items and every other type becomes a SELECTION item; the pic
		/// value is the image name handed to FindImage along with the level's image folder.
		/// </summary>
		TrialItem RecipeItemToTrialItem( RecipeItem item, bool isTarget)
		{
			TrialItem trialItem = new TrialItem( item.name, null, item.image);
			trialItem.presetSoundName = null;
			trialItem.FindImage( levelSettings.trialSettings.imageFolder);
			trialItem.isTarget = isTarget;
			trialItem.itemType = item.type == RecipeItemType.Ingredient ? ItemType.MODEL : ItemType.SELECTION;
			return trialItem;
		}

		void AddRecipeItemToTrial(Trial trial, RecipeItem item, bool isTarget)
		{
			TrialItem trialItem = RecipeItemToTrialItem( item, isTarget);
			trial.AddItem(trialItem);
		}


		/// <summary>
		/// Canceled trials change neither counter, so the same step is offered again; any other
		/// result counts the step as done and moves on to the next.
		/// </summary>
		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
		{
			if (trialResult == TrialResult.Canceled)
				return;

			trialsLeft--;
			currentRecipeStep++;
		}

		/// <summary>
		/// If the content text is empty or cannot be loaded, the method logs an error and returns
		/// with no items or recipes, and a later SetContent then throws.
		/// </summary>
		public override void SetupAdaptation()
		{
			contentFile = levelSettings.adaptationSettings.GetAdaptationParam<string>(CookingGameAdaptation.AdaptationParams.contentFile, contentFile);

			string fileContent = ResourceList.Instance.GetText(contentFile);
			if (string.IsNullOrEmpty(fileContent))
			{
				Debug.LogError("Failed to load CookingGame text content from " + contentFile + "!");
				return;
			}

			constantSeed = UnityEngine.Random.Range( int.MinValue, int.MaxValue);

			// First pass: an I:, T: or S: line starts an item, the non-blank lines after it are
			// its key=value parameters, and a blank line ends it. Sets are resolved during this
			// pass, so a set's members must be defined above it in the file.
			using (var reader = new StringReader(fileContent))
			{
				string line = null;

				RecipeItem currentItem = null;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0)
					{
						currentItem = null;
						continue;
					}
					if (line.StartsWith(";") || line.StartsWith("#"))
						continue;

					if (line.StartsWith("I:") || line.StartsWith("T:") || line.StartsWith("S:"))
					{
						ParseItemLine(line, ref currentItem);
						continue;
					}

					// A line that follows an item with no blank line in between is read as one of
					// its parameters; lines without '=' are ignored there.
					if (currentItem != null)
					{
						ParseItemParameterLine(line, currentItem);
					}
				}
			}

			// Second pass: recipes are parsed after all items exist, so steps may name items
			// defined anywhere in the file, earlier or later.
			using (var reader = new StringReader(fileContent))
			{
				string line = null;

				Recipe currentRecipe = null;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0)
					{
						if( currentRecipe != null)
						{
							// A blank line closes the recipe. A recipe that is still open at end
							// of file is added after the loop.
							recipes.Add( currentRecipe);
							currentRecipe = null;
						}
						continue;
					}
					if (line.StartsWith(";") || line.StartsWith("#"))
						continue;

					if (line.StartsWith("INTRO:"))
					{
						// global intro
						if( IntroTexts == null)
							IntroTexts = new List<string>();
						IntroTexts.Add( line.Substring( "INTRO:".Length).Trim());
						continue;
					}
					// A header is a line that contains '[' and ends with ']'; a new header also
					// closes any recipe still open.
					if( line.IndexOf( '[') >= 0 && line.IndexOf(']') == line.Length-1)
					{
						// there was existing one, should not happen?
						if( currentRecipe != null)
							recipes.Add( currentRecipe);

						currentRecipe = new Recipe(line);
						continue;
					}

					// Step lines start with '-' and are only taken inside an open recipe; other
					// lines are skipped.
					if( line.StartsWith("-") && currentRecipe != null)
					{
						ParseRecipeStepLine(line.Substring(1).Trim(), currentRecipe);
					}
				}
				if( currentRecipe != null)
					recipes.Add( currentRecipe);
			}
			Debug.Log("Parsed " + items.Count + " items.");
			Debug.Log("Parsed " + recipes.Count + " recipes.");
		}

        /// <summary>
        /// The content argument is not used; the recipe comes from the parsed file. Random.Range
        /// with int bounds excludes the maximum, so any index from 0 to Count-1 can be picked.
        /// </summary>
        public override void SetContent(IList<string> content)
		{
			if (recipes == null || recipes.Count < 1)
			{
				throw new InvalidOperationException("No recipes available!");
			}
			CurrentRecipe = recipes[UnityEngine.Random.Range(0, recipes.Count)];
			trialsLeft = CurrentRecipe.steps.Count;

			// Distractor tools are all Tool items in the table that the chosen recipe never uses.
			// Both lists are shuffled, which varies which distractors fill the free slots.
			this.recipeTools = this.CurrentRecipe.GetToolsNeeded();
			this.distractorTools = new List<RecipeItem>();

			foreach( KeyValuePair<string, RecipeItem> item in this.items)
			{
				if( item.Value.type == RecipeItemType.Tool && !this.recipeTools.Contains( item.Value))
					this.distractorTools.Add( item.Value);
			}

			this.recipeTools.Shuffle();
			this.distractorTools.Shuffle();
		}

		/// <summary>
		/// All three prefixes are two characters long, so one Substring serves them all. S: entries
		/// are not added to items; they matter only through a later set= parameter, which stores
		/// their member list in itemSets.
		/// </summary>
		void ParseItemLine(string line, ref RecipeItem item)
		{
			item = new RecipeItem();
			item.name = line.Substring("I:".Length).Trim();
			if (line.StartsWith("I:"))
			{
				item.type = RecipeItemType.Ingredient;
				items[item.name] = item;
			}
			else if (line.StartsWith("T:"))
			{
				item.type = RecipeItemType.Tool;
				items[item.name] = item;
			}
			else if (line.StartsWith("S:"))
			{
				item.type = RecipeItemType.ItemSet;
			}
		}

		void ParseItemParameterLine(string line, RecipeItem item)
		{
			if (item == null)
				return;

			int equalIndex = line.IndexOf('=');
			if (equalIndex > 0)
			{
				string name = line.Substring(0, equalIndex).Trim();
				string value = line.Substring(equalIndex + 1).Trim();

				// Keys are matched case-insensitively; an unknown key logs a warning and is
				// otherwise ignored.
				switch (name.ToLowerInvariant())
				{
					case "pic":
						item.image = value;
						break;
					case "tool":
						item.toolID = value;
						break;
					case "color":
						item.color = value;
						break;
					case "set":
						ParseItemSet(item, value);
						break;
					default:
						Debug.LogWarning("Unknown item parameter: " + name + "=" + value + ", in item: " + item.name);
						break;
				}
			}
		}

		/// <summary>
		/// Members are looked up only in items, so a set cannot contain another set. Unknown names
		/// are logged and skipped, and the set is stored only if at least one member was found,
		/// replacing any set of the same name.
		/// </summary>
		void ParseItemSet(RecipeItem itemSet, string values)
		{
			string[] itemNames = StringParser.SplitString(values); 
			var list = new List<RecipeItem>();

			RecipeItem item = null;
			foreach( string itemName in itemNames)
			{
				if( string.IsNullOrEmpty( itemName))
					continue;

				if( items.TryGetValue(itemName, out item))
				{
					list.Add(item);
				}
				else
				{
					Debug.LogError("Didn't find item named '" + itemName + "', can't add to item set '" + itemSet.name + "'");
				}
			}
			if( list.Count > 0)
				itemSets[ itemSet.name] = list;
		}

		/// <summary>
		/// Parses a step such as: Mix it targets="flour,egg|milk,bowl" dist="salt" tool="whisk".
		/// The instruction is the text before targets=, so a step line needs a targets= parameter.
		/// </summary>
		void ParseRecipeStepLine(string line, Recipe recipe)
		{
			RecipeStep recipeStep = new RecipeStep();

			int begin = line.IndexOf("targets=");
			recipeStep.text = line.Substring( 0, begin).Trim();
			Debug.Log( " - '" + recipeStep.text + "'"); 

			RecipeItem item = null;

			string targets = GetParameterValue("targets=", line);
			// With a comma the list is split. A value with '|' adds each found alternative to
			// optionalTargets, and any other value is looked up as a set, then as an item; in the
			// example, flour and bowl become targets and egg and milk become optional targets.
			// Without a comma the whole value is looked up as one name, so a lone a|b is not
			// split.
			if( targets.IndexOf( ',') > 0)
			{
				// parse each separately
				string[] values = StringParser.SplitString(targets);

				foreach( string value in values)
				{
					if( value.IndexOf('|' ) > 0)
					{
						// one of the targets is enough, it is optional
						string[] oTargets = value.Split(  '|');
						this.AddItemsThatExist( recipeStep.optionalTargets, oTargets);
					}
					else
					{
						List<RecipeItem> itemSet = null;
						if( itemSets.TryGetValue( value, out itemSet))
						{
							recipeStep.targets.AddRange( itemSet);
						}
						else if( items.TryGetValue( value, out item))
						{
							recipeStep.targets.Add( item);
						}
						else
						{
							Debug.LogError("Didn't find item named '"+ value +"'!");
						}
					}
				}
			}
			else
			{
				this.AddItemsThatExist( recipeStep.targets, targets);
			}

			string distractors = GetParameterValue("dist=", line);
			this.AddItemsThatExist( recipeStep.distractors, StringParser.SplitString(distractors));

			// A tool= value joins the required targets, and GetToolsNeeded later counts it as a
			// recipe tool when it names a Tool item.
			string tool = GetParameterValue("tool=", line);
			if( !string.IsNullOrEmpty( tool))
				this.AddItemsThatExist( recipeStep.targets, tool);

			recipe.steps.Add(recipeStep);
		}

		/// <summary>
		/// Each trimmed name is checked as a set first, so a set shadows an item with the same
		/// name. A set adds all its members, and a name found in neither table is logged and
		/// skipped.
		/// </summary>
		void AddItemsThatExist(List<RecipeItem> list, params string[] names)
		{
			for( int i = 0;i < names.Length;i++)
			{
				string name = names[i].Trim();

				List<RecipeItem> itemSet = null;
				RecipeItem item = null;
				if( itemSets.TryGetValue( name, out itemSet))
				{
					list.AddRange( itemSet);
				}
				else if( items.TryGetValue( name, out item))
				{
					list.Add( item);
				}
				else 
				{
					Debug.LogError("Didn't find item named '"+ name +"'!");
				}
			}
		}

		/// <summary>
		/// Expects a quoted value right after the parameter: contentStart skips the '=' and the
		/// opening quote, and the closing quote is searched from the character after it. Example:
		/// tool="whisk" gives whisk. A missing parameter returns null, and a value with no closing
		/// quote returns an empty string.
		/// </summary>
		private static string GetParameterValue( string param, string input)
		{
			if( !param.EndsWith( "="))
				param += "=";

			int startIndex = input.IndexOf( param);

			if( startIndex < 0)
				return null;

			int contentStart = startIndex + param.Length+1;
			int contentEnd = input.IndexOf('\"', contentStart+1);
			if( contentEnd-contentStart <= 0)
				return string.Empty;

			return input.Substring( contentStart, contentEnd-contentStart );
		}

        /// <summary>
        /// Ignores the practice flag and returns the number of recipe steps still to play.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials=true)
		{
			return trialsLeft;
		}

		/// <summary>
		/// Logs an error and returns null when the name is not among the ingredients and tools.
		/// </summary>
		public RecipeItem GetRecipeItem( string name)
		{
			RecipeItem item;
			if( !items.TryGetValue( name, out item))
				Debug.LogError("Didn't find item '" + name + "'!");
			return item;
		}
	}

}
