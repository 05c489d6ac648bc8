using UnityEngine;

using QuateVia.ingame;
using QuateVia.utils;

namespace QuateVia.game
{
    /// <summary>
    /// The instruction sounds that are currently available.
    /// need to add here when adding new instruction sounds.
    /// </summary>
    public enum InstructionSound
    {
        /// <summary>
        /// UNDETERMINED comes first so an unset value is zero.
        /// </summary>
        UNDETERMINED,
        welcome,
        /// <summary>
        /// Was created to enable auto skip
        /// after 1st time played. 
        /// </summary>
        DeskSelectorHelp,
        /// <summary>
        /// Members are numbered by position, so inserting a name in the middle shifts every later
        /// value.
        /// </summary>
        canStart,
        writename,
        entergame,
        choosecharacter,
        newcharacter,
        playerNotFound,
        playersWithSameName,
        headphones,
        skipWithArrow,
        choosecorrect,
        wordFormCorrect,
        WFCorrectWordWas,
        WFButYouWrote,
        WFNotQuite,
        mathFormCorrect,
        mathFormWrong,
        notQuite,
        CoinReward1,
        CoinReward2,
        CoinReward3,
        ChooseRewardLevel,
        RewardShopShown,
        RewardShopIntro,
        placeanimal,
        stickers1,
        stickers2,
        stickers3,
        stickers4,
        stickers5,
        stickers6,
        stickers7,
        /// <summary>
        /// number_0 to number_20 follow in order, so number_n sits n places after number_0.
        /// </summary>
        number_0,
        number_1,
        number_2,
        number_3,
        number_4,
        number_5,
        number_6,
        number_7,
        number_8,
        number_9,
        number_10,
        number_11,
        number_12,
        number_13,
        number_14,
        number_15,
        number_16,
        number_17,
        number_18,
        number_19,
        number_20,
        /// <summary>
        /// New sounds are added at the end to keep earlier values.
        /// </summary>
        PlayerPassCode,
    }
}
