/*
 * Tutorial steps in four groups: the intro walkthrough up to DONE, the FAIRY steps, ENDING, and
 * per-mode tutorials. The last member, NUM_TUTORIAL_PHASES, equals 50, the number of phases before
 * it.
 */
namespace PrismaticXNA
{
    public enum TutorialPhase {
        /// <summary>
        /// Members are numbered implicitly from 0, so inserting one shifts the value of every
        /// member after it.
        /// </summary>
        INTRO,

        WINDOWINTRO,
        OPENWINDOW,
        CHOOSEMIRRORINTRO,
        CHOOSEMIRRORINTRO2,
        CHOOSEMIRROR,
        PLACEMIRROR,
        CHOOSEPRISMINTRO,
        CHOOSEPRISMINTRO2,
        CHOOSEPRISM,
        PLACEPRISM,
        NEWLEVEL,
        NEWLEVEL2,
        NEWLEVEL3,
        HINTS,
        HINTS2,
        FLOORS,
        FLOORS2,
        GUIDEBEAM,
        GUIDEBEAM2,
        DONE,

        /// <summary>
        /// FAIRY1 has value 21. Fairies 5 and 6 have two steps each and the others three.
        /// </summary>
        FAIRY1,
        FAIRY1PART2,
        FAIRY1PART3,
        FAIRY2,
        FAIRY2PART2,
        FAIRY2PART3,
        FAIRY3,
        FAIRY3PART2,
        FAIRY3PART3,
        FAIRY4,
        FAIRY4PART2,
        FAIRY4PART3,
        FAIRY5,
        FAIRY5PART2,
        FAIRY6,
        FAIRY6PART2,
        FAIRY7,
        FAIRY7PART2,
        FAIRY7PART3,

        ENDING,

        /// <summary>
        /// TIMED_TUTORIAL is value 41 and VERSUS_TUTORIAL is 49.
        /// </summary>
        TIMED_TUTORIAL,
        TIMED_TUTORIAL2,
        PIECES_TUTORIAL,
        POINTS_TUTORIAL,
        PIECES_WRAPUP,
        GOLD_TIMED_TUTORIAL,
        GOLD_PIECES_TUTORIAL,
        GOLD_POINTS_TUTORIAL,
        VERSUS_TUTORIAL,
        NUM_TUTORIAL_PHASES
    }
}
