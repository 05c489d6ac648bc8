/*
 * Names the tutorial pop-up targets and gives a comparer for using them as dictionary or set keys.
 */
using System.Collections.Generic;

public enum TutorialKey {
    NONE,
    PLAY,
    SETTINGS,
    CHANGE_USER,
    ADD_USER,
    QUIT,
    USER_LIST,
    SOUND_SLIDER,
    SPEECH_SLIDER,
    SETTINGS_LANG_TEXT,
    SETTINGS_PLANETS_STATS,
    SETTINGS_APP_UPDATE,
    PROPOJECT,
    PLANET_ONE,
    PARM,
    PARM_LETTER,
    PARM_WORD,
    PARM_QUESTION,
    PARM_MINI_CHART,
    MAZEOCEAN,
    NEST,
    NEST_PLNAET_1,
    NEST_PLNAET_2,
    NEST_PLNAET_3,
    NEST_SCANNER,
    ADD_USER_NAME,
    ADD_USER_CREATE,
    ADD_USER_AVATAR,
    ADD_USER_BACK,
    CHANGE_USER_USER_LIST,
    NoNameQuit,
    NEST_PLANET_1_TAP,
    NEST_PLANET_2_TAP,
    NEST_PLANET_3_TAP,
   
}

public struct TutorialKeyComparer : IEqualityComparer<TutorialKey> {

    public bool Equals(TutorialKey x, TutorialKey y) {
        return x == y;
        
    }

    public int GetHashCode(TutorialKey obj) {
        // The hash is the enum value cast to a byte. The 34 members here take the values 0 to 33,
        // so each member gets a distinct hash.
        return (byte) obj;
    }
}
