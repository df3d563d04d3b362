/*
 * Draws a text progress bar on a fixed console row, then puts the cursor back where it was so
 * other output goes on undisturbed. Callers set the properties, then call Render each time the bar
 * should be redrawn.
 */
using System;
namespace BrileRex.Console {
	public class ConsoleProgressBar {
		private int _Top = 0;
		private int _Width = System.Console.WindowWidth;
		private long _MaxValue = 100;
		private long _Value = 0;
		private string _Text = "";
		private char _FillChar = '#';
		public int Top {
			get {
				return this._Top;
			}
			set {
				this._Top = value;
			}
		}
		public int Width {
			get {
				return this._Width;
			}
			set {
				this._Width = value;
			}
		}
		public long MaxValue {
			get {
				return this._MaxValue;
			}
			set {
				this._MaxValue = value;
			}
		}
		public long Value {
			get {
				return this._Value;
			}
			set {
				this._Value = value;
			}
		}
		public string Text {
			get {
				return this._Text;
			}
			set {
				this._Text = value;
			}
		}
		public char FillChar {
			get {
				return this._FillChar;
			}
			set {
				this._FillChar = value;
			}
		}
		public void Render() {
			int percent = (int)((double)this._Value / this._MaxValue * 100.0);
			if(percent < 0) {
				percent = 0;
			}
			int cursorTop = System.Console.CursorTop;
			int cursorLeft = System.Console.CursorLeft;
			System.Console.SetCursorPosition(0, this._Top);
			System.Console.Write(this._Text + " [");
			// Cells left after the text, " [", "] " and four characters for the padded percent;
			// width 80 with text "Copy" leaves 80-4-2-2-4 = 68.
			int size = this._Width - this._Text.Length - 2 - 2 - 4;
			for(int i = 0; i < size; i++) {
				// Cell i is filled while i/size is below the progress fraction, so half progress
				// fills the first half of the cells.
				if((double)i / size < (double)this._Value / this._MaxValue) {
					System.Console.Write(this._FillChar);
				} else {
					System.Console.Write(' ');
				}
			}
			System.Console.Write("] " + percent.ToString().PadLeft(3, ' ') + "%");
			System.Console.SetCursorPosition(cursorLeft, cursorTop);
		}
	}
}
