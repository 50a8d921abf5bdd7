/*
 * Converts between DryWetMIDI event types and the app's own MIDI event type. It also parses
 * strings into the app's input, execution and MIDI event enums, falling back to a default instead
 * of throwing on an unknown name.
 */
using CyviTra;
using Melanchall.DryWetMidi.Core;
using System;
using wa;

namespace App.Views
{
	class EventTypeConverter
	{
		// Convert DryWetMIDI event types to the config's event types, usable by the app
		public static TranslationMidiEventType ToTranslationEventType(MidiEventType me, TranslationMidiEventType d = TranslationMidiEventType.NOTE)
		{
			switch (me)
			{
				// note
				case MidiEventType.NoteOff:
				// NoteOff and NoteOn both become NOTE, and NOTE converts back to NoteOn, so a
				// NoteOff comes back as a NoteOn after a round trip.
				case MidiEventType.NoteOn:
					return TranslationMidiEventType.NOTE;

				// cc
				case MidiEventType.ControlChange:
					return TranslationMidiEventType.CONTROLCHANGE;

				// pitch bend
				case MidiEventType.PitchBend:
					return TranslationMidiEventType.PITCHBEND;

				// program change	
				case MidiEventType.ProgramChange:
					return TranslationMidiEventType.PROGRAMCHANGE;

				// Return default MIDI type
				default:
					// Any other type, such as a channel aftertouch event, returns d.
					return d;
			}
		}

		public static MidiEventType ToMidiEventType(TranslationMidiEventType te)
		{
			switch (te)
			{
				// note
				case TranslationMidiEventType.NOTE:
					return MidiEventType.NoteOn;

				// cc
				case TranslationMidiEventType.CONTROLCHANGE:
					return MidiEventType.ControlChange;

				// pitch bend
				case TranslationMidiEventType.PITCHBEND:
					return MidiEventType.PitchBend;

				// program change
				case TranslationMidiEventType.PROGRAMCHANGE:
					return MidiEventType.ProgramChange;

				// Return default MIDI type
				default:
					return MidiEventType.NoteOn;
			}
		}

		// If the app can handle this type of MIDI
		public static bool IsSupportedEventType(MidiEventType me)
		{
			// Accepts exactly the types that ToTranslationEventType converts without falling back
			// to its default.
			switch (me)
			{
				// note
				case MidiEventType.NoteOff:
				case MidiEventType.NoteOn:
				case MidiEventType.ControlChange:
				case MidiEventType.ProgramChange:
				case MidiEventType.PitchBend:
					return true;
			}

			return false;
		}

		// String > input type
		public static TranslationInputType ParseInputType(string s, TranslationInputType d = TranslationInputType.MIDI)
		{
			var re = d;
			// Upper-casing makes the match case-insensitive, so "midi" gives MIDI. An unknown name
			// throws ArgumentException, which is logged together with the default that is then
			// returned. Enum.Parse also accepts numeric strings, and a null s throws
			// NullReferenceException from ToUpperInvariant, which this catch does not handle.
			try { re = (TranslationInputType)Enum.Parse(typeof(TranslationInputType), s.ToUpperInvariant()); }
			catch (ArgumentException) { Console.WriteLine(s + ResourceKeys.CE() + re); }
			return re;
		}

		// String > Execution type
		public static TranslationExecutionType ParseExecutionType(string s, TranslationExecutionType d = TranslationExecutionType.KEY)
		{
			var re = d;
			// Follows the same pattern as ParseInputType, with KEY as the default.
			try { re = (TranslationExecutionType)Enum.Parse(typeof(TranslationExecutionType), s.ToUpper()); }
			catch (ArgumentException) { Console.WriteLine(s + ResourceKeys.Ce() + re); }
			return re;
		}

		// String > Output type
		public static TranslationMidiEventType ParseMidiEventType(string s, TranslationMidiEventType d = TranslationMidiEventType.NOTE)
		{
			var re = d;
			try { re = (TranslationMidiEventType)Enum.Parse(typeof(TranslationMidiEventType), s.ToUpper()); }
			catch (ArgumentException) { Console.WriteLine(s + ResourceKeys.CF() + re); }
			return re;
		}
	}
}
