/*
 * Holds one colour as three ints that travel as three bytes in R, G, B order. It converts the
 * colour to and from a WPF Color, three separate values and a hex string. FromHex accepts only '#'
 * followed by three or six hex digits and throws on anything else.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class KeyframeRGB : ReversibleBaseModel
	{
		public const int PACKET_LENGTH = 3;

		private static Regex HexRegex = new Regex("^#([0-9A-Fa-f]{6}|[0-9A-Fa-f]{3})$");

		public int R { get; set; }

		public int G { get; set; }

		public int B { get; set; }

		public KeyframeRGB(IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
		}

		public KeyframeRGB()
			: base(null, false)
		{
		}

		public KeyframeRGB(int r, int g, int b)
			: base(null, false)
		{
			R = r;
			G = g;
			B = b;
		}

		public override void Parse()
		{
			R = TakeAInt();
			G = TakeAInt();
			B = TakeAInt();
		}

		public override IEnumerable<byte> Serialize()
		{
			// Each component is cut to a byte that keeps its low 8 bits, so 256 would be written
			// as 0.
			return new byte[PACKET_LENGTH]
			{
				(byte)R,
				(byte)G,
				(byte)B
			};
		}

		public Color ToColor()
		{
			return Color.FromRgb((byte)R, (byte)G, (byte)B);
		}

		public static KeyframeRGB FromColor(Color color)
		{
			return new KeyframeRGB
			{
				R = color.R,
				G = color.G,
				B = color.B
			};
		}

		public static KeyframeRGB FromRGB(int r, int g, int b)
		{
			return new KeyframeRGB
			{
				R = r,
				G = g,
				B = b
			};
		}

		public static KeyframeRGB FromHex(string hexColor)
		{
			if (!HexRegex.IsMatch(hexColor))
			{
				throw new ArgumentException("Invalid hex string: " + hexColor);
			}
			int r;
			int g;
			int b;
			// The short form doubles each digit, so "#F80" gives 255, 136, 0; the long form reads
			// digit pairs, so "#1A2B3C" gives 26, 43, 60.
			if (hexColor.Length == 4)
			{
				r = Convert.ToInt32(string.Format("{0}{1}", hexColor[1], hexColor[1]), 16);
				g = Convert.ToInt32(string.Format("{0}{1}", hexColor[2], hexColor[2]), 16);
				b = Convert.ToInt32(string.Format("{0}{1}", hexColor[3], hexColor[3]), 16);
			}
			else
			{
				r = Convert.ToInt32(string.Format("{0}{1}", hexColor[1], hexColor[2]), 16);
				g = Convert.ToInt32(string.Format("{0}{1}", hexColor[3], hexColor[4]), 16);
				b = Convert.ToInt32(string.Format("{0}{1}", hexColor[5], hexColor[6]), 16);
			}
			return new KeyframeRGB(r, g, b);
		}

		public override string ToString()
		{
			// Each component prints as at least two uppercase hex digits, so 26, 43, 60 gives
			// #1A2B3C.
			return $"#{R:X2}{G:X2}{B:X2}";
		}
	}
}
