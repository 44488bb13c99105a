/*
 * Builds an HTML string that starts with a head holding a style block of Calibri text classes,
 * then appends rules and paragraphs one line at a time. The constructor creates that head, and
 * each later call adds one line after a newline. The constructor puts "#" in front of backColor,
 * but InsertText writes its color value into the style attribute exactly as passed.
 */
namespace SelroVo.Helper
{
	internal class Html
	{
		public string HtmlString { get; set; }

		public const string ColorsBlack = "000000";
		public const string ColorsWhite = "FFFFFF";


		private string DefaultColor { get; set; }

		private void AddString(string s)
		{
			// Each piece starts on a new line, so HtmlString never ends with a newline.
			HtmlString = HtmlString + System.Environment.NewLine + s;
		}

		public Html(string forecolor = null, string font = null, string backColor = null)
		{
			DefaultFont = font;
			DefaultColor = forecolor;

			HtmlString = "<head>";
			AddString("<style>");
			AddString("body { background-color: #" + backColor + ";}");
			AddString(".break { page-break-before: always; font-size:2pt }");
			// The two digits after "f" give the point size and a suffix gives the line height, so
			// "f09_150" becomes font-size 9pt with line-height 150%.
			var lst = new[] { "f07", "f08", "f09", "f10", "f11", "f12", "f14", "f16", "f18", "f20", "f09_150", "f09_140", "f09_130", "f09_120", "f09_110","f08_110" };
			foreach (var f in lst)
			{
				AddString("." + f);
				AddString("{");
				AddString("font-family: Calibri;");
				var size = System.Convert.ToInt32(f.Substring(1, 2));
				AddString("font-size: " + size + "pt;");
				if (f.Contains("narrow"))
				{
					AddString("line-height:100%;");
				}
				if (f.Contains("_150"))
				{
					AddString("line-height:150%;");
				}
				if (f.Contains("_140"))
				{
					AddString("line-height:140%;");
				}
				if (f.Contains("_130"))
				{
					AddString("line-height:130%;");
				}
				if (f.Contains("_120"))
				{
					AddString("line-height:120%;");
				}
				if (f.Contains("_110"))
				{
					AddString("line-height:110%;");
				}
				AddString("word-spacing: 0; margin-top: 0; margin-bottom: 0");
				AddString("}");
			}

			AddString(".small");
			AddString("{");
			AddString("font-family: Calibri;");
			AddString("font-size: 3pt;");
			AddString("word-spacing: 0; margin-top: 0; margin-bottom: 0");
			AddString("}");

			AddString(".onePoint");
			AddString("{");
			AddString("font-family: Calibri;");
			AddString("font-size: 1pt;");
			AddString("word-spacing: 0; margin-top: 0; margin-bottom: 0");
			AddString("}");

			AddString(".impressum");
			AddString("{");
			AddString("font-family: Calibri;");
			AddString("font-size: 8pt;");
			AddString("word-spacing: 0; margin-top: 0; margin-bottom: 0");
			AddString("}");

			AddString(".fAddress");
			AddString("{");
			AddString("font-family: Calibri;");
			AddString("font-size: 11pt;");
			AddString("word-spacing: 0; margin-top: 0; margin-bottom: 0");
			AddString("}");

			AddString("</style>");
			AddString("</head>");
		}


		public string DefaultFont { get; set; }

		public void InsertLine()
		{
			const string hrLine = "<hr size=\"1\" noshade=\"noshade\">";
			AddString(hrLine);
		}

		/// <summary>
		/// A null or empty font or color falls back to the constructor's default. The font is used
		/// as the paragraph's class name and the text is inserted without escaping.
		/// </summary>
		public void InsertText(string text, string font = null, string colorvalue = "")
		{
			if (string.IsNullOrEmpty(colorvalue))
			{
				colorvalue = DefaultColor;
			}
			if (string.IsNullOrEmpty(font))
			{
				font = DefaultFont;
			}
			string htmlzeile = "<p class=\"%font\" style=\"color:" + colorvalue + "\">";
			htmlzeile = htmlzeile.Replace("%font", font) + text;
			htmlzeile = htmlzeile + "</p>";
			AddString(htmlzeile);
		}
	}
}
