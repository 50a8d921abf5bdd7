/*
 * Wraps one DryWetMidi event together with the input device it came from, and flattens channel
 * events into two ints and a channel number that listeners can read and edit. ParseMidiEvent fills
 * these fields from the event. SetChannel, SetData1 and SetData2 write a new value into both the
 * event and the matching field, so the event that is later sent matches what listeners see.
 * IsHandled and Targets let listeners stop dispatch or pick the output devices. The copy
 * constructor clones the event, so editing a copy leaves the source message's event untouched.
 */
using Melanchall.DryWetMidi.Common;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Interaction;
using System;
using System.Collections.Generic;
using System.Linq;
using wa;

namespace App.Model
{
    public class MidiMessage
    {
        // General Settings
        private MidiEvent? midiEvent;
        /// <summary>
        /// Input device the event arrived on; may be null when a message is built without a source.
        /// </summary>
        private InputDeviceRef? device;
        private int data1;
        private int data2;
        private int channel;
        /// <summary>
        /// Set once when the object is created; the setter is private and never called, so this is
        /// always the construction time.
        /// </summary>
        private DateTime timestamp = DateTime.Now;
        /// <summary>
        /// When a listener sets this to true, the device manager skips SendToOutputs for the
        /// message, but MessageDispatched still fires.
        /// </summary>
        public bool IsHandled = false;

        // Binding Settings
        public List<OutputDeviceRef> Targets = default!;

        // Getters/Setters
        public MidiEvent? Event
        {
            get { return midiEvent; }
            private set { midiEvent = value; }
        }

        public InputDeviceRef? Device
        {
            get { return device; }
            private set { device = value; }
        }

        public int Data1
        {
            get { return data1; }
            private set { data1 = value; }
        }

        public int Data2
        {
            get { return data2; }
            private set { data2 = value; }
        }

        public int Channel
        {
            get { return channel; }
            private set { channel = value; }
        }

        public DateTime Timestamp
        {
            get { return timestamp; }
            private set { timestamp = value; }
        }

        // Constructor
        public MidiMessage(MidiEvent midiEvent, InputDeviceRef? device)
        {
            // The event is stored by reference, not copied, so the Set* methods below change the
            // caller's MidiEvent object itself.
            ParseMidiEvent(midiEvent);
            Device = device;
        }

        // Copy constructor
        public MidiMessage(MidiMessage message)
        {
            // Requires the source to have an event. Cloning gives the copy its own event, so
            // SetData1 and similar calls on the copy do not reach the original.
            ParseMidiEvent(message.Event!.Clone());
            Device = message.Device;
            IsHandled = message.IsHandled;
            // A new list keeps AddTargets on the copy from changing the source's list; null is
            // kept as null so the copy still means "all outputs".
            Targets = message.Targets == null ? null! : new List<OutputDeviceRef>(message.Targets);
        }

        private void ParseMidiEvent(MidiEvent midiEvent)
        {
            Event = midiEvent;

            // Each channel-event type is cast to its concrete class and its values are narrowed to
            // ints; the casts cannot fail because EventType decides which class is present.
            switch (midiEvent.EventType)
            {
                case MidiEventType.NoteOn:
                case MidiEventType.NoteOff:
                    NoteEvent noteEvent = (NoteEvent)midiEvent;

                    Data1 = (byte)noteEvent!.NoteNumber;
                    // NoteOff always reports Data2 as 0 whatever velocity it carries, e.g. NoteOff
                    // note 60 velocity 64 gives Data1 60, Data2 0. A NoteOn with velocity 0 also
                    // gives 0, so both forms read the same.
                    Data2 = midiEvent.EventType == MidiEventType.NoteOff ? 0 : (byte)noteEvent!.Velocity;
                    Channel = (byte)noteEvent.Channel;
                    break;
                case MidiEventType.ControlChange:
                    ControlChangeEvent ccEvent = (ControlChangeEvent)midiEvent;

                    Data1 = (byte)ccEvent!.ControlNumber;
                    Data2 = (byte)ccEvent!.ControlValue;
                    Channel = (byte)ccEvent!.Channel;
                    break;

                case MidiEventType.PitchBend:
                    PitchBendEvent pbEvent = (PitchBendEvent)midiEvent;
                    // The pitch value is 14-bit (0–16383), so it does not fit in a byte; both
                    // fields get the full value, e.g. centred bend 8192 gives Data1 = Data2 =
                    // 8192.
                    Data1 = (int)pbEvent!.PitchValue;
                    Data2 = (int)pbEvent!.PitchValue;
                    Channel = (byte)pbEvent!.Channel;
                    break;
                case MidiEventType.ProgramChange:
                    ProgramChangeEvent pcEvent = (ProgramChangeEvent)midiEvent;

                    // Program change has only one data value, so both fields mirror the program
                    // number; SetData2 writes the program number too, matching this.
                    Data1 = (byte)pcEvent!.ProgramNumber;
                    Data2 = (byte)pcEvent!.ProgramNumber;
                    Channel = (byte)pcEvent!.Channel;
                    break;
                case MidiEventType.NoteAftertouch:
                    NoteAftertouchEvent pEvent = (NoteAftertouchEvent)midiEvent;

                    Data1 = (byte)pEvent!.NoteNumber;
                    Data2 = (byte)pEvent!.AftertouchValue;
                    Channel = (byte)pEvent!.Channel;
                    break;
                case MidiEventType.ChannelAftertouch:
                    ChannelAftertouchEvent chEvent = (ChannelAftertouchEvent)midiEvent;

                    // Channel aftertouch also has one value, copied into both fields the same way.
                    Data1 = (byte)chEvent!.AftertouchValue;
                    Data2 = (byte)chEvent!.AftertouchValue;
                    Channel = (byte)chEvent!.Channel;
                    break;
                // Any other event type (system, meta and the like) reads as 0/0 on channel 0,
                // which looks the same as a channel-0 message with zero data.
                default:
                    Data1 = 0;
                    Data2 = 0;
                    Channel = 0;
                    break;
            }
        }

        public void SetChannel(Melanchall.DryWetMidi.Common.FourBitNumber command)
        {
            // Only channel events carry a channel. For any other event just the Channel field
            // changes and the event itself is left as it was.
            ChannelEvent? chEvent = Event as ChannelEvent;

            if (chEvent != null)
            {
                chEvent.Channel = command;
                Event = chEvent;
            }

            Channel = (byte)command;
        }

        /// <summary>
        /// Except for pitch bend, the int is cast to byte first, keeping only its low 8 bits (e.g. 300
        /// becomes 44), before conversion to SevenBitNumber. Data1 still stores the int as given, so it may differ from
        /// what the event holds. NoteEvent matches both NoteOn and NoteOff.
        /// </summary>
        public void SetData1(int dataOneByte)
        {
            if (Event is NoteEvent noteEvent)
            {
                noteEvent.NoteNumber = (Melanchall.DryWetMidi.Common.SevenBitNumber)(byte)dataOneByte;
                Event = noteEvent;
            }
            else if (Event is ControlChangeEvent ccEvent)
            {
                ccEvent.ControlNumber = (Melanchall.DryWetMidi.Common.SevenBitNumber)(byte)dataOneByte;
                Event = ccEvent;
            }
            else if (Event is ProgramChangeEvent pcEvent)
            {
                pcEvent.ProgramNumber = (Melanchall.DryWetMidi.Common.SevenBitNumber)(byte)dataOneByte;
                Event = pcEvent;
            }
            else if (Event is PitchBendEvent pEvent)
            {
                // For pitch bend the full 14-bit value is written to PitchValue, e.g. 8192 is the
                // centre.
                pEvent.PitchValue = (ushort)dataOneByte;
                Event = pEvent;
            }
            else if (Event is NoteAftertouchEvent pAEvent)
            {
                pAEvent.NoteNumber = (Melanchall.DryWetMidi.Common.SevenBitNumber)(byte)dataOneByte;
                Event = pAEvent;
            }
            else if (Event is ChannelAftertouchEvent chEvent)
            {
                chEvent.AftertouchValue = (Melanchall.DryWetMidi.Common.SevenBitNumber)(byte)dataOneByte;
                Event = chEvent;
            }

            // Event types not matched above are left alone; only the field is updated.
            Data1 = dataOneByte;
        }

        public void SetData2(int dataTwoByte)
        {
            if (Event is NoteEvent noteEvent)
            {
                noteEvent.Velocity = (Melanchall.DryWetMidi.Common.SevenBitNumber)(byte)dataTwoByte;
                Event = noteEvent;
            } else if (Event is ControlChangeEvent ccEvent)
            {
                ccEvent.ControlValue = (Melanchall.DryWetMidi.Common.SevenBitNumber)(byte)dataTwoByte;
                Event = ccEvent;
            }
            else if (Event is ProgramChangeEvent pcEvent)
            {
                // Program change has no second data value, so Data2 also writes the program
                // number.
                pcEvent.ProgramNumber = (Melanchall.DryWetMidi.Common.SevenBitNumber)(byte)dataTwoByte;
                Event = pcEvent;
            }
            else if (Event is PitchBendEvent pEvent)
            {
                pEvent.PitchValue = (ushort)dataTwoByte;
                Event = pEvent;
            } else if (Event is NoteAftertouchEvent pAEvent)
            {
                pAEvent.AftertouchValue = (Melanchall.DryWetMidi.Common.SevenBitNumber)(byte)dataTwoByte;
                Event = pAEvent;
            }
            else if (Event is ChannelAftertouchEvent chEvent)
            {
                // For channel aftertouch SetData1 and SetData2 both write the same aftertouch
                // value.
                chEvent.AftertouchValue = (Melanchall.DryWetMidi.Common.SevenBitNumber)(byte)dataTwoByte;
                Event = chEvent;
            }

            Data2 = dataTwoByte;
        }

        /// <summary>
        /// Merges bindings into Targets and skips any entry already present, as judged by
        /// List.Contains and OutputDeviceRef's equality. When Targets is null, which means "all
        /// outputs", this narrows the message to a copy of bindings alone.
        /// </summary>
        public void AddTargets(List<OutputDeviceRef> bindings)
        {
            if (Targets != null) {
                foreach (OutputDeviceRef mBinding in bindings)
                {
                    if (!Targets.Contains(mBinding))
                    {
                        Targets.Add(mBinding);
                    }
                }
            } else
            {
                Targets = new List<OutputDeviceRef>(bindings!);
            }
        }

        /// <summary>
        /// Passing null puts the message back to sending to all session outputs.
        /// </summary>
        public void SetTargets(List<OutputDeviceRef>? bindings)
        {
            Targets = bindings!;
        }

        public override string ToString()
        {
            // Used in the manager's log lines: event type, Data1 and Data2 joined by a
            // ResourceKeys separator string. It requires Event to be set.
            return Event!.EventType + ResourceKeys.BH() + Data1 + ResourceKeys.BH() + Data2;
        }
    }
}
