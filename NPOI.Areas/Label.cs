/*
 * Pairs a text string with a System.Drawing foreground color, both freely settable.
 */
using System;
using System.Drawing;

namespace NPOI
{
	public class Label
	{
		public Color ForeColor { get; set; }
		public String Text { get; set; }
	}
}
