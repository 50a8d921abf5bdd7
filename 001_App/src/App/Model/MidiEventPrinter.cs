/*
 * Builds human-readable one-line text for MIDI data using two fluent builders. In each builder the
 * With… calls store options and return the same instance, and Build reads those options to
 * assemble the string. EventTextBuilder formats a single message according to its event type. It
 * can show a second value next to the message's own Data2, an alternate text and a label.
 * SequenceTextBuilder writes a LabeledList as its prefix followed by one slot per item. Which
 * items show their values is chosen by a highlight list, and per-index numeric annotations can be
 * added. All fixed pieces of text come from wa.ResourceKeys.
 */
using System.Collections.Generic;
using System.Linq;
using Melanchall.DryWetMidi.Core;
using System.Text;

namespace App.Model
{
    public class EventTextBuilder
    {
        /// <summary>
        /// Source of Data1, Data2 and the event type that Build switches on.
        /// </summary>
        private MidiMessage message;
        /// <summary>
        /// Optional second value. It is printed after Data2 only when it is set and differs from
        /// Data2.
        /// </summary>
        private int? velocity;
        private string label;
        private string alternateText;
        private bool includeValue = true;

        /// <summary>
        /// Create new printer for MIDI.
        /// </summary>
        /// <param name="message">The <see cref="MidiMessage"/> to translate.</param>
        public EventTextBuilder(MidiMessage message)
        {
            this.message = message;
        }

        /// <summary>
        /// Set the label appended to the printed event.
        /// </summary>
        public EventTextBuilder WithLabel(string label)
        {
            this.label = label;
            return this;
        }

        /// <summary>
        /// Include data values or not on event print.<br/>
        /// <b>Default:</b> true
        /// </summary>
        public EventTextBuilder WithIncludeValue(bool includeValue)
        {
            this.includeValue = includeValue;
            return this;
        }

        /// <summary>
        /// Set the data b value of the event.
        /// </summary>
        public EventTextBuilder WithVelocity(int? velocity)
        {
            this.velocity = velocity;
            return this;
        }

        public EventTextBuilder WithAlternateText(string alternateText)
        {
            this.alternateText = alternateText;
            return this;
        }

        /// <summary>
        /// Get the MIDI translated to human-readable text.
        /// </summary>
        public string Build()
        {
            // Data1 of −1 means there is nothing to print, except for pitch bend, whose text is
            // built even then.
            if (message.Data1 == -1 && message.Event.EventType != MidiEventType.PitchBend)
            {
                return null;
            }

            StringBuilder GetPath = new StringBuilder();
            // Event types not listed here add no body text, but a label is still appended.
            switch (message.Event.EventType)
            {
                case MidiEventType.PitchBend:
                    GetPath.Append(FormatPitchBend());
                    break;
                case MidiEventType.ProgramChange:
                    GetPath.Append(FormatProgramChange());
                    break;
                case MidiEventType.ControlChange:
                    GetPath.Append(FormatControlChange());
                    break;
                case MidiEventType.NoteOff:
                case MidiEventType.NoteOn:
                    GetPath.Append(FormatNote());
                    break;
            }

            // The label goes after the event text, between two fixed pieces of text.
            if (label != null)
            {
                GetPath.Append(wa.ResourceKeys.BK() + label + wa.ResourceKeys.BL());
            }

            return GetPath.ToString();
        }

        /// <summary>
        /// Writes the note name for Data1, then Data2 when values are on. For example, Data1 60,
        /// Data2 100 and velocity 80 gives the name for 60, then 100, a separator and 80. With
        /// velocity null or 100, only 100 is printed.
        /// </summary>
        private string FormatNote()
        {
            StringBuilder GetPath = new StringBuilder();

            GetPath.Append(wa.ResourceKeys.St() + MidiHelper.ToNoteName(message.Data1));
            if (includeValue)
            {
                if (velocity == null || velocity == message.Data2)
                {
                    GetPath.Append(wa.ResourceKeys.SU() + message.Data2);
                }
                else
                {
                    GetPath.Append(wa.ResourceKeys.SU() + message.Data2 + wa.ResourceKeys.Su() + velocity.Value);
                }
            }
            return GetPath.ToString();
        }

        /// <summary>
        /// Same value rule as FormatNote, but it prints the controller number instead of a note
        /// name.
        /// </summary>
        private string FormatControlChange()
        {
            StringBuilder GetPath = new StringBuilder();

            GetPath.Append(wa.ResourceKeys.SV() + message.Data1);
            if (includeValue)
            {
                if (velocity == null || velocity == message.Data2)
                {
                    GetPath.Append(wa.ResourceKeys.Sv() + message.Data2);
                }
                else
                {
                    GetPath.Append(wa.ResourceKeys.Sv() + message.Data2 + wa.ResourceKeys.Su() + velocity.Value);
                }
            }
            else if (alternateText != null)
            {
                // Alternate text is used only when values are switched off, and it takes their
                // place.
                GetPath.Append(wa.ResourceKeys.BH() + alternateText);
            }

            return GetPath.ToString();
        }

        /// <summary>
        /// When values are on, the alternate text, if any, goes between the value prefix and Data1.
        /// </summary>
        private string FormatPitchBend()
        {
            StringBuilder GetPath = new StringBuilder();

            GetPath.Append(wa.ResourceKeys.SW());
            if (includeValue)
            {
                GetPath.Append(wa.ResourceKeys.Sv());
                if (alternateText != null)
                {
                    GetPath.Append(alternateText);
                }
                GetPath.Append(message.Data1);
            }

            return GetPath.ToString();
        }

        /// <summary>
        /// Prints only the program number. includeValue, velocity and alternateText have no effect
        /// here.
        /// </summary>
        private string FormatProgramChange()
        {
            StringBuilder GetPath = new StringBuilder();

            GetPath.Append(wa.ResourceKeys.Sw() + message.Data1);

            return GetPath.ToString();
        }
    }

    /// <summary>
    /// Represents a string printer for <see cref="LabeledList"/> objects.
    /// </summary>
    public class SequenceTextBuilder
    {
        private LabeledList labeledList;
        /// <summary>
        /// Indexed like the list items. A missing index counts as not highlighted.
        /// </summary>
        private List<bool> highlights;
        private string trailer;
        /// <summary>
        /// Keys are item indexes, and each value is printed after that item whether or not it is
        /// highlighted.
        /// </summary>
        private Dictionary<int, double> valueAnnotations;
        private int? limit;

        /// <summary>
        /// Initializes a new instance of the <see cref="SequenceTextBuilder"/> class with the specified <see cref="LabeledList"/> object.
        /// </summary>
        /// <param name="labeledList">The <see cref="LabeledList"/> object to be printed.</param>
        public SequenceTextBuilder(LabeledList labeledList)
        {
            this.labeledList = labeledList;
        }

        /// <summary>
        /// Set the values appended after the items at the given indexes.
        /// </summary>
        public SequenceTextBuilder WithValueAnnotations(Dictionary<int, double> valueAnnotations)
        {
            this.valueAnnotations = valueAnnotations;
            return this;
        }

        /// <summary>
        /// Set the text appended at the end.
        /// </summary>
        public SequenceTextBuilder WithTrailer(string trailer)
        {
            this.trailer = trailer;
            return this;
        }

        public SequenceTextBuilder WithLimit(int? limit)
        {
            this.limit = limit;
            return this;
        }

        /// <summary>
        /// Set which item indexes have their values printed.
        /// </summary>
        public SequenceTextBuilder WithHighlights(List<bool> highlights)
        {
            this.highlights = highlights;
            return this;
        }

        /// <summary>
        /// Get the string for this set of preferences.
        /// </summary>
        public string Build()
        {
            // Each item slot gets one of three forms. A highlighted item prints a separator and
            // the item. An item after the last highlighted index prints wa.ResourceKeys.a(). Any
            // other item prints the SX() placeholder.
            StringBuilder GetPath = new StringBuilder();
            GetPath.Append(labeledList.Prefix.ToString());
            List<object> restOfProperties = labeledList.Items.ToList<object>();
            for (int num = 0; num < restOfProperties.Count; num++)
            {
                object element = restOfProperties[num];

                // True only when the highlight list is long enough to cover this index and its
                // entry is true.
                bool printValue = highlights?.Count > num && highlights[num] == true;
                // With no highlight list the fallback int.MaxValue is never below num, so every
                // item gets the SX() placeholder. With a list holding no true, LastIndexOf returns
                // −1, so every item gets a(). With highlights [false, true] and four items, the
                // slots are placeholder, item, a(), a().
                bool printx = (highlights?.LastIndexOf(true) ?? int.MaxValue) < num;
                GetPath.Append(printValue ? (wa.ResourceKeys.BH() + element.ToString()) : (printx ? wa.ResourceKeys.a() : wa.ResourceKeys.SX()));
                if (valueAnnotations?.ContainsKey(num) ?? false)
                {
                    GetPath.Append(wa.ResourceKeys.Su() + valueAnnotations[num].ToString());

                }
            }
            // The trailer goes last, after every item and annotation.
            if (trailer != null)
            {
                GetPath.Append(wa.ResourceKeys.BH() + trailer);
            }

            return GetPath.ToString();
        }
    }
}
