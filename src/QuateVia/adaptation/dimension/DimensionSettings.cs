/*
 * Holds the adaptation settings for content dimensions: an activation flag, per-content limits and
 * triggers, and a minimum syllable content chance. Limits and triggers come in through the Add
 * methods, which create their lists lazily, so both lists stay null until the first add.
 * GetLatestAllowedDimension reads the limits through GetLimitsForContent. ApplyTriggers tests each
 * trigger against a GeneralDimensionAdaptation and applies the ones reached to the current
 * player's progress.
 */
using System.Collections.Generic;
using QuateVia.adaptation.generaldimension;
using UnityEngine;
using QuateVia.player;

namespace QuateVia.adaptation.dimension
{
	public class DimensionSettings
	{	

		/// <summary>
		/// Only Activate sets this, and no shown code clears it, so code that checks it once, as in
		/// an Awake, needs Activate to have run first.
		/// </summary>
		public bool IsActive { get; private set; }
		public RequirementType generalDimensionContentRequirement;
		public bool generalDimensionShowLearnedLetters;
		public float generalDimensionLettersOnlyLimit = 0.4f;

		List<DimensionTrigger> dimensionTriggers;
		List<DimensionLimit> dimensionLimits;
		public float minSyllableContentsChance;

		public void Activate()
		{
			this.IsActive = true;
		}

		/// <summary>
		/// Gets the limits for content.
		/// </summary>
		/// <returns>The limits for content.</returns>
		/// <param name="contentType"></param>
		public List<DimensionLimit> GetLimitsForContent(ContentType contentType)
		{
			// Returns null when no limits were added, but an empty list when limits exist and none
			// of them target contentType; callers must handle both.
			if (dimensionLimits == null || dimensionLimits.Count <= 0)
			{
				return null;
			}

			List<DimensionLimit> contentTypeLimits= new List<DimensionLimit>();

			foreach(DimensionLimit limit in dimensionLimits)
			{
				if (limit.targetContent == contentType)
				{
					contentTypeLimits.Add(limit);
				}
			}
			return contentTypeLimits;
		}
		public int GetLatestAllowedDimension(ContentType contentType)
		{
			List<DimensionLimit> limits = GetLimitsForContent(contentType);

			// Keeps the smallest index among the active limits, and -1 means there is no active
			// limit; for example, active limits 5 and 3 plus an inactive 1 give 3.
			int dimensionMinIndex = -1;
			if (limits != null && limits.Count > 0)
			{
				foreach(DimensionLimit limit in limits)
				{
					if (limit.isActive())
					{
						if(dimensionMinIndex < 0 || limit.dimensionLimitIndex < dimensionMinIndex)
						{
							dimensionMinIndex = limit.dimensionLimitIndex;
						}
					}
				}
			}
			return dimensionMinIndex;
		}

		public void ApplyTriggers(GeneralDimensionAdaptation gda)
		{
			if (dimensionTriggers == null || dimensionTriggers.Count <= 0)
			{
				return;
			}

			foreach (DimensionTrigger trigger in dimensionTriggers)
			{
				PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
				// A trigger whose name the progress check already accepts is skipped without
				// testing TriggerReached; the current player must exist here.
				if (progress.CheckAdaptationTriggers(new string[] { trigger.name })) continue;

				if (trigger.TriggerReached(gda))
				{
					trigger.ApplyTrigger(progress);
				}
			}
		}

		public void AddDimensionLimit(DimensionLimit limit)
		{
			if (dimensionLimits == null)
			{
				dimensionLimits = new List<DimensionLimit>();
			}

			dimensionLimits.Add(limit);
		}

		public void AddDimensionTrigger(DimensionTrigger trigger)
		{
			if (dimensionTriggers == null)
			{
				dimensionTriggers = new List<DimensionTrigger>();
			}

			dimensionTriggers.Add(trigger);
		}

        public void SetMinContentChance(ContentType contentType, float minChance)
        {
            // Only the syllable type is stored; any other content type is ignored.
            if(contentType == ContentType.Syllables)
            {
                this.minSyllableContentsChance = minChance;
            }
        }
    }
}
