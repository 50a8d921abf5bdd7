/*
 * Stand-in for Melanchall.DryWetMidi.MusicTheory. The program imports the namespace but uses none
 * of its types; this enum of the twelve note names is what makes the namespace exist.
 */
namespace Melanchall.DryWetMidi.MusicTheory
{
    public enum NoteName
    {
        C,
        CSharp,
        D,
        DSharp,
        E,
        F,
        FSharp,
        G,
        GSharp,
        A,
        ASharp,
        B
    }
}
