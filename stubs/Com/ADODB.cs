// Stand-in for ADODB.Stream (ActiveX Data Objects), a Windows COM component that can't be had
// here: only ReadText, handing out a text n characters at a time, then "".
using System;

namespace ADODB
{
	public class Stream
	{
		private readonly string text;
		private int position;

		public Stream(string text)
		{
			this.text = text;
		}

		public string ReadText(int numChars)
		{
			string part = text.Substring(position, Math.Min(numChars, text.Length - position));
			position += part.Length;
			return part;
		}
	}
}
