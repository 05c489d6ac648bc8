/*
 * Maps each IngameModule value to the scene to load and to the main game class, using extension
 * methods on the enum. Both switches list the same modules, so a new module value needs a case in
 * each, or that method throws NotImplementedException. Several modules share a scene or a class,
 * and the two mappings do not always group them alike: PlainClassicGame has its own scene but
 * reuses the ClassicGame class. Generic throws in both methods.
 */
using System;

using QuateVia.ingame.balloongame;
using QuateVia.ingame.laddergame;
using QuateVia.adventuremap;
using QuateVia.ingame.demo;
using QuateVia.ingame;
using QuateVia.ingame.bubblegame;
using QuateVia.ingame.dialoguegame;
using QuateVia.ingame.flashingtext;
using QuateVia.ingame.flashingwords;
using QuateVia.ingame.flashlight;
using QuateVia.ingame.flowgame;
using QuateVia.ingame.froggame;
using QuateVia.ingame.freestyleforming;
using QuateVia.ingame.hurdling;
using QuateVia.ingame.karaoke;
using QuateVia.ingame.lettertracing;
using QuateVia.ingame.memorygame;
using QuateVia.ingame.memorytaskcolours;
using QuateVia.ingame.quizgame;
using QuateVia.ingame.sectionpicking;
using QuateVia.ingame.sentenceforming;
using QuateVia.ingame.segmentation;
using QuateVia.ingame.shootingrangegame;
using QuateVia.ingame.soundassembly;


namespace QuateVia.ingame
{
	public static class IngameModuleFinder
	{
		/// <summary>
		/// Maps a module to the game module scene name.
		/// </summary>
		/// <returns>The game module scene name.</returns>
		/// <param name="type">Type.</param>
		public static SceneName GetGameModuleScene (this IngameModule type)
		{
			// A case label with no return of its own falls through to the next return, so paired
			// labels share one scene.
			switch (type) {
			case IngameModule.LetterSoundTest:
				return SceneName.LetterSoundTest;
			case IngameModule.ClassicGame:
				return SceneName.ClassicGame;
			// This value gets a scene of its own here, while GetGameModuleType returns ClassicGame
			// for it.
			case IngameModule.PlainClassicGame:
				return SceneName.PlainClassicGame;
			// WordFormingGame has no scene of its own and loads BaseWritingGame.
			case IngameModule.WordFormingGame:
			case IngameModule.BaseWritingGame:
				return SceneName.BaseWritingGame;
			case IngameModule.StoryGame:
				return SceneName.StoryGame;
			case IngameModule.StarGame:
				return SceneName.StarGame;
			// The classic and modern ladder variants load the same scene, as the two balloon
			// variants below do.
			case IngameModule.LadderGameClassic:
			case IngameModule.LadderGameModern:
				return SceneName.LadderGame;
			case IngameModule.FlowGame:
				return SceneName.FlowGame;
			case IngameModule.DiggingGame:
				return SceneName.DiggingGame;
			case IngameModule.FrogGame:
				return SceneName.FrogGame;
			case IngameModule.BalloonGameClassic:
			case IngameModule.BalloonGameContinuous:
				return SceneName.BalloonGame;
			case IngameModule.PirateGame:
				return SceneName.PirateGame;
			case IngameModule.ShootingRangeGame:
				return SceneName.ShootingRangeGame;
			case IngameModule.JoinDemo:
				return SceneName.JoinDemo;
			// StoryDemo reuses the StoryGame scene, and GetGameModuleType gives it the StoryGame
			// class too.
			case IngameModule.StoryDemo:
				return SceneName.StoryGame;
			case IngameModule.MinimalPairDemo:
				return SceneName.MinimalPairDemo;
			case IngameModule.AuditoryDetection:
				return SceneName.AuditoryDetection;
			case IngameModule.QuizGame:
				return SceneName.QuizGame;
			case IngameModule.PhonologyTest:
				return SceneName.PhonologyTest;
			case IngameModule.PhonologyTestLarge:
				return SceneName.PhonologyTestLarge;
			// FluencyTest loads the QuestionnaireGame scene even though the enum name differs.
			case IngameModule.FluencyTest:
				return SceneName.QuestionnaireGame;
			case IngameModule.MemoryTaskColours:
				return SceneName.MemoryTaskColours;
			case IngameModule.SentenceForming:
				return SceneName.SentenceForming;
			case IngameModule.FreestyleForming:
				return SceneName.FreestyleForming;
			// The grouped letter-sound test shares its scene with LetterSoundTest.
			case IngameModule.LetterSoundTestGrouped:
				return SceneName.LetterSoundTest;
			case IngameModule.SelectionDemo:
				return SceneName.SelectionDemo;
			case IngameModule.SegmentationTask:
				return SceneName.SegmentationTask;
			case IngameModule.SectionPicking:
				return SceneName.SectionPicking;
			case IngameModule.DialogueGame:
				return SceneName.DialogueGame;
			case IngameModule.FlashlightGame:
				return SceneName.FlashlightGame;
			case IngameModule.FlashingTextGame:
				return SceneName.FlashingTextGame;
			case IngameModule.PictureMatchingGame:
				return SceneName.PictureMatchingGame;
			case IngameModule.Karaoke:
				return SceneName.Karaoke;
			case IngameModule.MicrophoneRecorderGame:
				return SceneName.MicrophoneRecorderGame;
			case IngameModule.TempleGame:
				return SceneName.TempleGame;
			case IngameModule.PictureLocationGame:
				return SceneName.PictureLocationGame;
			case IngameModule.AdventureMapLevelSelector:
				return SceneName.AdventureMapLevelSelector;
			case IngameModule.FlashingWordsGame:
				return SceneName.FlashingWordsGame;
			case IngameModule.BubbleGame:
				return SceneName.BubbleGame;
            case IngameModule.SoundAssemblyGame:
				return SceneName.SoundAssemblyGame;
			case IngameModule.MemoryGame:
				return SceneName.MemoryGame;
			case IngameModule.LetterTracingGame:
				return SceneName.LetterTracingGame;
			case IngameModule.HurdlingGame:
				return SceneName.HurdlingGame;
			// Generic gets InvalidOperationException, so only values with no case reach the
			// NotImplementedException below.
			case IngameModule.Generic:
				throw new InvalidOperationException ("Cannot instantiate Generic module");
			// Any value with no case lands here, including a number cast to IngameModule that
			// names no member, and the message includes that value.
			default:
				throw new NotImplementedException ("Unknown module type " + type);
			}
		}

		/// <summary>
		/// Maps a module to its main class type.
		/// </summary>
		/// <returns>The game module type.</returns>
		/// <param name="type">Module.</param>
		public static Type GetGameModuleType (this IngameModule type)
		{
			// The grouping matches GetGameModuleScene except where noted. The result is the
			// module's main class as a Type, not an instance.
			switch (type) {
			case IngameModule.LetterSoundTest:
				return typeof(LetterSoundTest);
			case IngameModule.ClassicGame:
				return typeof(ClassicGame);
			// PlainClassicGame and ClassicGame share this class even though their scenes differ.
			case IngameModule.PlainClassicGame:
				return typeof(ClassicGame);
			// WordFormingGame maps to BaseWritingGame here too, matching its scene.
			case IngameModule.WordFormingGame:
			case IngameModule.BaseWritingGame:
				return typeof(BaseWritingGame);
			case IngameModule.StoryGame:
				return typeof(StoryGame);
			case IngameModule.StarGame:
				return typeof(StarGame);
			// Both ladder variants return LadderGame and both balloon variants below return
			// BalloonGame, giving one class per shared scene.
			case IngameModule.LadderGameClassic:
			case IngameModule.LadderGameModern:
				return typeof(LadderGame);
			case IngameModule.FlowGame:
				return typeof(FlowGame);
			case IngameModule.DiggingGame:
				return typeof(DiggingGame);
			case IngameModule.FrogGame:
				return typeof(FrogGame);
			case IngameModule.BalloonGameClassic:
			case IngameModule.BalloonGameContinuous:
				return typeof(BalloonGame);
			case IngameModule.PirateGame:
				return typeof(PirateGame);
			case IngameModule.ShootingRangeGame:
				return typeof(ShootingRangeGame);
			case IngameModule.JoinDemo:
				return typeof(JoinDemo);
			// StoryDemo has no class of its own and runs as StoryGame.
			case IngameModule.StoryDemo:
				return typeof(StoryGame);
			case IngameModule.MinimalPairDemo:
				return typeof(MinimalPairDemo);
			case IngameModule.AuditoryDetection:
				return typeof(AuditoryDetection);
			case IngameModule.QuizGame:
				return typeof(QuizGame);
			case IngameModule.PhonologyTest:
				return typeof(PhonologyTest);
			case IngameModule.PhonologyTestLarge:
				return typeof(PhonologyTestLarge);
			// FluencyTest runs as QuestionnaireGame, the class matching its scene.
			case IngameModule.FluencyTest:
				return typeof(QuestionnaireGame);
			case IngameModule.MemoryTaskColours:
				return typeof(MemoryTaskColours);
			case IngameModule.SentenceForming:
				return typeof(SentenceForming);
			case IngameModule.FreestyleForming:
				return typeof(FreestyleForming);
			// Grouped letter-sound tests run on the same LetterSoundTest class as the ungrouped
			// ones.
			case IngameModule.LetterSoundTestGrouped:
				return typeof(LetterSoundTest);
			case IngameModule.SelectionDemo:
				return typeof(SelectionDemo);
			case IngameModule.SegmentationTask:
				return typeof(SegmentationTask);
			case IngameModule.SectionPicking:
				return typeof(SectionPicking);
			case IngameModule.DialogueGame:
				return typeof(DialogueGame);
			case IngameModule.FlashlightGame:
				return typeof(FlashlightGame);
			case IngameModule.FlashingTextGame:
				return typeof(FlashingTextGame);
			case IngameModule.PictureMatchingGame:
				return typeof(PictureMatchingGame);
			case IngameModule.Karaoke:
				return typeof(Karaoke);
			case IngameModule.MicrophoneRecorderGame:
				return typeof(MicrophoneRecorderGame);
			case IngameModule.TempleGame:
				return typeof(TempleGame);
			case IngameModule.PictureLocationGame:
				return typeof(PictureLocationGame);
			case IngameModule.AdventureMapLevelSelector:
				return typeof(AdventureMapLevelSelector);
			case IngameModule.FlashingWordsGame:
				return typeof(FlashingWordsGame);
			case IngameModule.BubbleGame:
				return typeof(BubbleGame);
            case IngameModule.SoundAssemblyGame:
                return typeof(SoundAssemblyGame);
			case IngameModule.MemoryGame:
				return typeof(MemoryGame);
			case IngameModule.LetterTracingGame:
				return typeof(LetterTracingGame);
			case IngameModule.HurdlingGame:
				return typeof(HurdlingGame);
			// Generic is refused with InvalidOperationException, the same rule as in
			// GetGameModuleScene.
			case IngameModule.Generic:
				throw new InvalidOperationException ("Cannot instantiate Generic module");
			// A value without a case here throws even if GetGameModuleScene maps it, so the two
			// switches must be extended together.
			default:
				throw new NotImplementedException ("Unknown module type " + type);
			}
		}
	}
}
