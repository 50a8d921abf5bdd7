/*
 * The hidden strings of the scripting settings page (labels, tooltip and brush keys, a style
 * class, font sizes, messages). The texts are not part of this source: each accessor returns a
 * placeholder, its own name, or "0" where the page parses the value as a number.
 */
namespace App.Views2;

public static class Resources
{
	public static string str10 => nameof(str10);
	public static string str11 => nameof(str11);
	public static string str12 => nameof(str12);
	public static string str13 => nameof(str13);
	public static string str14 => nameof(str14);
	public static string str15 => nameof(str15);
	public static string str16 => nameof(str16);
	public static string str17 => nameof(str17);
	public static string str18 => nameof(str18);
	public static string str19 => nameof(str19);
	public static string str20 => nameof(str20);
	public static string str21 => nameof(str21);
	public static string str22 => nameof(str22);
	public static string str23 => nameof(str23);
	public static string str24 => nameof(str24);
	public static string str25 => nameof(str25);
	public static string str26 => nameof(str26);
	public static string str27 => nameof(str27);
	public static string str28 => nameof(str28);
	public static string str29 => nameof(str29);
	public static string str30 => nameof(str30);
	public static string str31 => nameof(str31);
	public static string str32 => nameof(str32);
	public static string str33 => nameof(str33);
	public static string str34 => nameof(str34);
	public static string str35 => nameof(str35);
	// A font size item: its text is parsed as a number.
	public static string str36 => "0";
	public static string str37 => "0";
	public static string str38 => "0";
	public static string str39 => "0";
	public static string str40 => "0";
	public static string str41 => "0";
	public static string str42 => "0";
	public static string str43 => "0";
	public static string str44 => "0";
	public static string str45 => "0";
	public static string str46 => nameof(str46);
	public static string str47 => nameof(str47);
	public static string str48 => nameof(str48);
	public static string str49 => nameof(str49);
	public static string str50 => nameof(str50);
	public static string str51 => nameof(str51);
	public static string str52 => nameof(str52);
	public static string str53 => nameof(str53);
	public static string str54 => nameof(str54);
	public static string str55 => nameof(str55);
	public static string str56 => nameof(str56);
	public static string str57 => nameof(str57);
	public static string str58 => nameof(str58);
	public static string wifMapColor => nameof(wifMapColor);
	public static string wifMappedColor => nameof(wifMappedColor);
	public static string wifComboColor => nameof(wifComboColor);
	public static string wifBackColor => nameof(wifBackColor);
}
