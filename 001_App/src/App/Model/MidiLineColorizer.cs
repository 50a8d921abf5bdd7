/*
 * Colors each line of the MIDI log editor by the position of each space-separated token.
 * AvaloniaEdit calls ColorizeLine for every visible line. The method splits the line's text,
 * tracks each token's start and end offsets within the line, and picks a color by token index.
 * Token 0 and a fixed set of later positions are gray, token 1 is colored by matching it against
 * ResourceKeys strings, and other listed positions take a theme color resource. ColorPart turns
 * line-relative offsets into document offsets for ChangeLinePart.
 */
using App.Views;
using Avalonia.Media;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using System;
using wa;

namespace App.Model
{
    internal class MidiLineColorizer : DocumentColorizingTransformer
    {
        protected override void ColorizeLine(DocumentLine line)
        {
            // StringSplitOptions.None keeps empty tokens, so each separator still counts as
            // exactly one character. The offset math below relies on that.
            string[] parts = CurrentContext.Document.GetText(line).Split(' ', StringSplitOptions.None);
            int start = 0;
            int end = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                // Offsets are relative to the line start; e.g. for "ab cd" token 0 spans 0–2, then
                // start becomes 3 and token 1 spans 3–5.
                end = start + part.Length;
                switch (i)
                {
                    case 0:
                        ColorPart(line, start, end, Colors.Gray);
                        break;
                    case 4:
                    case 5:
                    case 7:
                    case 8:
                    case 10:
                    case 11:
                    case 13:
                    case 14:
                    case 15:
                        ColorPart(line, start, end, Colors.Gray);
                        break;
                    case 1:
                        // Token 1 is matched against several ResourceKeys strings, each with its
                        // own color; an unmatched value keeps the default foreground.
                        if (part == ResourceKeys.SC() || part == ResourceKeys.Sc())
                        {
                            ColorPart(line, start, end, Colors.Green);
                        }
                        else if (part == ResourceKeys.gd())
                        {
                            ColorPart(line, start, end, Colors.Teal);
                        }
                        else if (part == ResourceKeys.ge())
                        {
                            ColorPart(line, start, end, Colors.Orange);
                        }
                        else if (part == ResourceKeys.gf())
                        {
                            ColorPart(line, start, end, Colors.Purple);
                        }
                        break;
                    case 2:
                    case 3:
                    case 6:
                    case 9:
                    case 12:
                    case 16:
                        // These positions use a color looked up from the theme resources, fetched
                        // again for each token; positions above 16 keep the default color.
                        ColorPart(line, start, end, ControlExtensions2.GetColorResource(ResourceKeys.ab()));
                        break;
                }
                // Skips the single separator character that follows this token.
                start = end + 1;
            }
        }

        private void ColorPart(DocumentLine line, int start, int end, Color color)
        {
            // ChangeLinePart takes document offsets, so the line's own offset is added; each part
            // gets a new opaque brush.
            ChangeLinePart(line.Offset + start, line.Offset + end, element =>
            {
                element.TextRunProperties.SetForegroundBrush(new SolidColorBrush(color, 1d));
            });
        }
    }
}
