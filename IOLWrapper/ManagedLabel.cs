/*
 * Wraps a native label and converts WPF colours to and from a single packed 32-bit ARGB value.
 */
using iol;
using System;
using System.Windows.Media;

namespace IOLWrapper
{
	public class ManagedLabel : LabelHandle
	{
		public unsafe ManagedLabel(Label* iolLabel) : base(iolLabel)
		{
		}

		/// <summary>
		/// Packs alpha into the top byte: A 255, R 16, G 32, B 48 becomes 0xFF102030.
		/// </summary>
		public unsafe ManagedLabel(string name, Color color, int identifier) : base(Module1.NewLabel(name, (uint)(color.A << 24 | color.R << 16 | color.G << 8 | color.B), identifier))
		{
		}

		private static Color toColor(uint argb)
		{
			// Unpacks in the reverse order. Each byte cast keeps the low 8 bits, so 0xFF102030
			// gives back A 255, R 16, G 32, B 48.
			return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
		}

		public unsafe string getName()
		{
			string result = Module1.GetLabelName(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe Color getColor()
		{
			Color result = ManagedLabel.toColor(Module1.GetLabelColor(this.GetInstance()));
			GC.KeepAlive(this);
			return result;
		}

		public unsafe int getIdentifier()
		{
			int result = Module1.GetLabelIdentifier(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe int getIndex()
		{
			int result = Module1.GetLabelIndex(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}
	}
}
