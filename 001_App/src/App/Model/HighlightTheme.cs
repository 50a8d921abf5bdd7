/*
 * A syntax-colour theme that maps each highlight property to a colour. Any property the theme
 * lacks falls back to a fixed default table. Both constructors copy their source dictionary, so
 * themes never share state with the defaults or with their caller. ToJson and TryParse round-trip
 * the map as JSON. The brush helpers turn colours into new Avalonia brushes, optionally with a low
 * alpha for tints.
 */
using System.Collections.Generic;
using Avalonia.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CyviTra.Scripting.Highlighting;
using Views;
using Color = Avalonia.Media.Color;

namespace App.Model;

public class HighlightTheme
{
	/// <summary>
	/// An alpha of 25 out of 255 gives about 10% opacity for tinted brushes.
	/// </summary>
	public const int DefaultAlpha = 25;
	public const int DefaultLimit = 100;

	private readonly Dictionary<HighlightProperty, Color> Colors;

	public HighlightTheme()
	{
		Colors = new Dictionary<HighlightProperty, Color>(DefaultColors);
	}

	public HighlightTheme(Dictionary<HighlightProperty,Color> colors)
	{
		Colors = new Dictionary<HighlightProperty, Color>(colors);
	}

	public void SetColor(HighlightProperty property,Color color)
	{
		if (Colors.ContainsKey(property))
		{
			Colors[property] = color;
		}
		else
		{
			Colors.Add(property,color);
		}
	}
    
	/// <summary>
	/// Unset properties fall back to DefaultColors; a property missing there as well throws
	/// KeyNotFoundException.
	/// </summary>
	public Color GetColor(HighlightProperty property)
	{
		if (Colors.ContainsKey(property))
		{
			return Colors[property];
		}
        
		return DefaultColors[property];
	}

	/// <summary>
	/// Returns a new brush on every call, so callers may change it freely.
	/// </summary>
	public SolidColorBrush GetBrush(HighlightProperty property)
	{
		return new SolidColorBrush(GetColor(property));
	}

	/// <summary>
	/// Keeps RGB and replaces alpha. Selection (0,120,215) with the default gives
	/// ARGB(25,0,120,215).
	/// </summary>
	public SolidColorBrush GetBrushWithAlpha(HighlightProperty property, byte opacity = DefaultAlpha)
	{
		var color = GetColor(property);
		
		return new SolidColorBrush(
			Color.FromArgb(opacity,
			               color.R, 
			               color.G, 
			               color.B
			));
	}
    
	public static SolidColorBrush ToBrush(Color color, byte opacity = DefaultAlpha)
	{
		return new SolidColorBrush(
			Color.FromArgb(opacity,
			               color.R, 
			               color.G, 
			               color.B
			));
	}

	public Dictionary<HighlightProperty, Avalonia.Media.Color> CopyColors()
	{
		return new Dictionary<HighlightProperty, Avalonia.Media.Color>(Colors);
	}

	/// <summary>
	/// Serialises a copy, so the live map is never handed to the serializer.
	/// </summary>
	public string ToJson()
	{
		return JsonConvert.SerializeObject(CopyColors(), JsonSettings);
	}

	public static bool TryParse(string jsonString, out HighlightTheme? colors)
	{
		// Json.NET cannot read Avalonia colours on its own, so the colour converter is passed in.
		// The parsed map is then copied again by the constructor.
		if (FileStore.TryDeserializeWithConverters<Dictionary<HighlightProperty, Avalonia.Media.Color>>(
			    jsonString, new JsonConverter[] { new NullableColorJsonConverter() }, out object value, true))
		{
			colors = new((Dictionary<HighlightProperty, Avalonia.Media.Color>)value);
			
			return true;
		}

		// On failure the out value is null, so callers must check the return value before using
		// it.
		colors = null;
			
		return false;
	}

	#region Statics

	/// <summary>
	/// Replace makes Json.NET create fresh collections instead of merging into existing ones when
	/// it populates objects.
	/// </summary>
	public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings(){
		ContractResolver = new DefaultContractResolver {
			NamingStrategy = new SnakeCaseNamingStrategy()
		},
		ObjectCreationHandling = ObjectCreationHandling.Replace,
		// Colours are written as text, the form TryParse and the settings file read back.
		Converters = { new NullableColorJsonConverter() }
	};

	/// <summary>
	/// The fallback for every property. Callers only ever receive copies, so this table stays
	/// unchanged.
	/// </summary>
	private static readonly Dictionary<HighlightProperty, Color> DefaultColors =
		new Dictionary<HighlightProperty, Color>()
		{
			{
				HighlightProperty.Default,
				Color.FromRgb(255, 255, 255)
			},
			{
				HighlightProperty.Error,
				Color.FromRgb(255, 125, 125)
			},
			{
				HighlightProperty.String,
				Color.FromRgb(255, 255, 255)
			},
			{
				HighlightProperty.Number,
				Color.FromRgb(180, 170, 130)
			},
			{
				HighlightProperty.Command,
				Color.FromRgb(156, 220, 254)
			},
			{
				HighlightProperty.Event,
				Color.FromRgb(255, 236, 156)
			},
			{
				HighlightProperty.Subscript,
				Color.FromRgb(255, 185, 123)
			}, {
				HighlightProperty.Local_Variable,
				Color.FromRgb(174, 225, 154)
			},
			{
				HighlightProperty.Global_Variable, 
				Color.FromRgb(97, 225, 166)
			},
			{
				HighlightProperty.Keyword,
				Color.FromRgb(216, 160, 223)
			},
			{
				HighlightProperty.Operator,
				Color.FromRgb(230, 220, 220)
			},
			{
				HighlightProperty.Grouping,
				Color.FromRgb(230, 210, 190)
			}, {
				HighlightProperty.Comment,
				Color.FromRgb(140, 140, 145)
			}, {
				HighlightProperty.Line_Number,
				Color.FromRgb(255, 255, 255)
			}, {
				HighlightProperty.Selection,
				Color.FromRgb(0, 120, 215)
			},
			{
				HighlightProperty.Caret,
				Color.FromRgb(255, 255, 255)
			},
			{
				HighlightProperty.Reference,
				Color.FromRgb(36, 64, 98)
			},
			{
				HighlightProperty.Background,
				Color.FromRgb(46, 46, 46)
			},
			{
				HighlightProperty.Tooltip_Background,
				Color.FromRgb(35, 35, 35)
			}
		};

	public static Color GetDefaultColor(HighlightProperty property)
	{
		return DefaultColors[property];
	}
	
	public static Dictionary<HighlightProperty,Color> CopyDefaultColors()
	{
		return new Dictionary<HighlightProperty, Color>(DefaultColors);
	}

	#endregion
}
