/*
 * The kinds a translation rule is built from: its input, MIDI event, action, hold release and the
 * value match modes, plus the key and click actions. Where the settings defaults and the editors
 * use two names for one meaning, the second name is an alias with the same value.
 */
namespace CyviTra
{
    public enum TranslationInputType { MIDI, KEY, OSC }

    public enum TranslationMidiEventType { NOTE, NOTE_ON = NOTE, CONTROLCHANGE, PITCHBEND, PROGRAMCHANGE }

    public enum TranslationExecutionType { KEY, CLICK, SCROLL, SCRIPT, MIDI, OSC }

    public enum TranslationExecutionHoldReleaseMode { MATCH, DURATION, AFTER_DURATION = DURATION, TOGGLE }

    public enum CCValueMatchType { EXACT, ANY, INCREASE, DECREASE, RANGE }

    public enum PitchbendValueMatchType { EXACT, PRECISE = EXACT, APPROXIMATE, ANY }

    public enum OscValueMatchType { EXACT, ANY, RANGE, INCREASE, DECREASE }

    public enum KeyAction { STROKE, DOWN_THEN_UP = STROKE, DOWN, UP, HOLD }

    public enum ClickAction { CLICK, PRESS, RELEASE, UP = RELEASE, HOLD }
}
